using Com.Zenvelin.Constant;
using Com.Zenvelin.Dot;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// Records the user's operations: one JSON line per operation in BaseFolder\dot\yyyyMMdd.log,
    /// which the log upload takes along.
    /// </summary>
    public static class GernerMethod
    {
        private static readonly object fileLock = new object();

        public static string DotFolder
        {
            get { return Path.Combine(Constants.BaseFolder, "dot"); }
        }

        public static void SendDotModel(DotOperaType type, params object[] args)
        {
            Write(new Dictionary<string, object>
            {
                { "time", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") },
                { "type", type.ToString() },
                { "args", args },
            });
        }

        /// <summary>
        /// Records the machine the program runs on.
        /// </summary>
        public static void SendSystemInfo()
        {
            Write(new Dictionary<string, object>
            {
                { "time", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") },
                { "type", "SystemInfo" },
                { "os", Environment.OSVersion.ToString() },
                { "is64", Environment.Is64BitOperatingSystem },
                { "processors", Environment.ProcessorCount },
                { "machine", Environment.MachineName },
                { "version", Constants.ProductVersion },
            });
        }

        private static void Write(Dictionary<string, object> record)
        {
            try
            {
                string line = JsonConvert.SerializeObject(record, Formatting.None);
                lock (fileLock)
                {
                    FileUtil.CreateDirectory(DotFolder);
                    File.AppendAllText(Path.Combine(DotFolder, DateTime.Now.ToString("yyyyMMdd") + ".log"), line + Environment.NewLine);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("SendDotModel", ex);
            }
        }
    }
}
