namespace Com.Zenvelin.Cloud.UIControl
{
    /// <summary>
    /// One step of the breadcrumb: the folder's name and the folder (BindingData).
    /// </summary>
    public class Crumb : NotifyProperty
    {
        private string address;
        private bool isVisibility = true;
        private double width;

        public string Address
        {
            get { return address; }
            set { address = value; SetPropretyChanged(this, "Address"); }
        }

        public object BindingData { get; set; }

        /// <summary>
        /// False while the crumb is folded away for lack of room.
        /// </summary>
        public bool IsVisibility
        {
            get { return isVisibility; }
            set { isVisibility = value; SetPropretyChanged(this, "IsVisibility"); }
        }

        /// <summary>
        /// The room the breadcrumb has (set on resize; the breadcrumb caps a name at its own MaxWidth).
        /// </summary>
        public double Width
        {
            get { return width; }
            set { width = value; SetPropretyChanged(this, "Width"); }
        }
    }
}
