using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Com.Zenvelin.NamedPipe;
using Newtonsoft.Json;

namespace Com.Zenvelin.MateAddin.UIControls
{
    /// <summary>
    /// The document-camera button of the whiteboard's tool bar (its name "btnAltimeter" keeps the
    /// active tool as it is). A click asks the main program, through LoginMain, for the camera
    /// view (GetAlimeterWhiteBoard).
    /// </summary>
    public class Altimeter : Button
    {
        public Altimeter()
        {
            Name = "btnAltimeter";
            Content = "高拍仪";
            ToolTip = "高拍仪";
            Click += Altimeter_Click;
        }

        private void Altimeter_Click(object sender, RoutedEventArgs e)
        {
            var msg = new Dictionary<string, object> { { "type", (int)PipeMsgType.GetAlimeterWhiteBoard } };
            PipeInterfaces.Instances().SendMsg(JsonConvert.SerializeObject(msg));
        }
    }
}
