using Com.Zenvelin.MsgCore;
using EventCore;
using System.Windows;
using System.Windows.Controls;

namespace Com.Zenvelin.Mate.UIControls
{
    /// <summary>
    /// The whiteboard's document-camera tool ("展台"): it asks the main program, in whose process
    /// the whiteboard runs, for the camera window (CustomEvent.AlimeterWhiteBoard on the bus).
    /// </summary>
    public class Altimeter : Button
    {
        public Altimeter()
        {
            Content = "展台";
            Padding = new Thickness(12, 4, 12, 4);
            Click += Altimeter_Click;
        }

        private void Altimeter_Click(object sender, RoutedEventArgs e)
        {
            EventBus.GetInstance().AsycTriggerId(new ModuleEventData((int)CustomEvent.AlimeterWhiteBoard, ""));
        }
    }
}
