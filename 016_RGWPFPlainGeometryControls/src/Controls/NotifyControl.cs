using System.ComponentModel;
using System.Windows.Controls;

namespace RG.WPF.PlainGeometry.Controls
{
    /// <summary>
    /// A control that reports changes of its plain properties (for bindings to them).
    /// </summary>
    public class NotifyControl : Control, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
