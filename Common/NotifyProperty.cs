/*
 * Gives view models and modules a PropertyChanged event raised by property name, plus a log4net
 * logger created on first use.
 */
using System.ComponentModel;

namespace Com.Zenvelin
{
    /// <summary>
    /// The base of view models and modules that raise PropertyChanged.
    /// </summary>
    public class NotifyProperty : INotifyPropertyChanged
    {
        private log4net.ILog log;

        public event PropertyChangedEventHandler PropertyChanged;

        protected log4net.ILog Log
        {
            // GetType() names the logger after the runtime subclass, not NotifyProperty.
            get { return log ?? (log = log4net.LogManager.GetLogger(GetType())); }
        }

        public void SetPropretyChanged(object sender, string propertyName)
        {
            PropertyChanged?.Invoke(sender, new PropertyChangedEventArgs(propertyName));
        }

        public void SetPropretyChanged(string propertyName)
        {
            SetPropretyChanged(this, propertyName);
        }
    }
}
