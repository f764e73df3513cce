using RG.WPF.SolidGeometry.Constans;
using System.Windows;

namespace RG.WPF.SolidGeometry
{
    /// <summary>
    /// The solid inserted from the window: its type and its saved view (JSON, with the snapshot's
    /// Path).
    /// </summary>
    public class InsertInfoEventArgs : RoutedEventArgs
    {
        public InsertInfoEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source)
        {
        }

        public GeometryType Type { get; set; }

        public string Info { get; set; }
    }
}
