using Com.Zenvelin.Constant;
using Com.Zenvelin.Utils;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Com.Zenvelin.Mate.UIControls
{
    /// <summary>
    /// The whiteboard's document-camera tool ("展台"): it starts the document camera the way its
    /// desktop shortcut does, the launcher RGMate.exe in the program folder with the start type 1.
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
            string exe = Path.Combine(Constants.LocalFolder, "RGMate.exe");
            try
            {
                Process.Start(new ProcessStartInfo(exe, "1") { UseShellExecute = false, WorkingDirectory = Constants.LocalFolder });
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("Altimeter: " + exe, ex);
            }
        }
    }
}
