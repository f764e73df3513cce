using System.Collections.Generic;

namespace Com.Zenvelin.Courseware.Interaction.DataModel
{
    /// <summary>
    /// A chapter of a book with its sections; the menu's tree items bind IsExpanded and IsSelected
    /// both ways.
    /// </summary>
    public class ChaptersMsg : NotifyProperty
    {
        private bool isExpanded;
        private bool isSelected;

        public long Id { get; set; }

        public string Name { get; set; }

        public List<ChaptersMsg> Childs { get; set; } = new List<ChaptersMsg>();

        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                isExpanded = value;
                SetPropretyChanged(this, nameof(IsExpanded));
            }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                SetPropretyChanged(this, nameof(IsSelected));
            }
        }
    }
}
