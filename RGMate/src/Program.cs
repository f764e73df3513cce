using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Com.Zenvelin.Login;
using Com.Zenvelin.NamedPipe;
using Newtonsoft.Json;

namespace Com.Zenvelin.RGMate
{
    /// <summary>
    /// The launcher that the desktop shortcuts ("展台", "课堂小助") and the autostart value start,
    /// with a StartAppType as argument: it starts LoginMain from its own folder, and for "展台"
    /// then asks for the document camera over LoginMain's pipe, as MateAddin's 高拍仪 button does.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            int type;
            int.TryParse(args.Length > 0 ? args[0] : "", out type);
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            LoginShowWindow start = type == (int)StartAppType.AutoRun ? LoginShowWindow.AUTO_START_WINDOW : LoginShowWindow.START_WINDOW;
            Process.Start(new ProcessStartInfo(Path.Combine(folder, "LoginMain.exe"), ((int)start).ToString())
            {
                UseShellExecute = true,
                WorkingDirectory = folder
            });
            if (type != (int)StartAppType.ScreenTogo)
            {
                return;
            }
            // kept until LoginMain serves its pipe, which hands it on to the main program
            PipeInterfaces pipe = PipeInterfaces.Instances();
            pipe.SendMsg(JsonConvert.SerializeObject(new Dictionary<string, object> { { "type", (int)PipeMsgType.GetAlimeterWhiteBoard } }));
            using (ManualResetEventSlim sent = new ManualResetEventSlim())
            {
                pipe.Connected += (sender, e) => sent.Set();
                pipe.Start("LoginMainPipe", false);
                sent.Wait(TimeSpan.FromMinutes(1));
            }
        }
    }
}
