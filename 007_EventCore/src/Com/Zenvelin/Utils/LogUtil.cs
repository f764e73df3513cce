using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using System;
using System.IO;
using System.Reflection;

namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// The program's log (log4net). UpdateLogFolder configures it from the program's
    /// log4net.config and puts the log files under the base folder, one folder per program.
    /// </summary>
    public static class LogUtil
    {
        private static ILog log;

        public static ILog Log
        {
            get
            {
                if (log == null)
                {
                    log = LogManager.GetLogger(Assembly.GetEntryAssembly() ?? typeof(LogUtil).Assembly, "Zenvelin");
                }
                return log;
            }
        }

        /// <summary>
        /// Configures log4net from configFile (when it exists) and points every file appender at
        /// baseFolder\log\appName\; without the file, a rolling file log is set up there.
        /// </summary>
        /// <param name="watch">reload the configuration when the file changes</param>
        /// <param name="appendToFile">append to the day's file instead of overwriting it</param>
        public static void UpdateLogFolder(string configFile, string baseFolder, string appName, bool watch, bool appendToFile)
        {
            ILog appLog = LogManager.GetLogger(Assembly.GetEntryAssembly() ?? typeof(LogUtil).Assembly, appName);
            Hierarchy hierarchy = (Hierarchy)appLog.Logger.Repository;
            string folder = Path.Combine(baseFolder, "log", appName);
            Directory.CreateDirectory(folder);
            if (File.Exists(configFile))
            {
                if (watch)
                {
                    XmlConfigurator.ConfigureAndWatch(hierarchy, new FileInfo(configFile));
                }
                else
                {
                    XmlConfigurator.Configure(hierarchy, new FileInfo(configFile));
                }
            }
            else
            {
                PatternLayout layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline%exception");
                layout.ActivateOptions();
                RollingFileAppender appender = new RollingFileAppender
                {
                    Layout = layout,
                    RollingStyle = RollingFileAppender.RollingMode.Date,
                    DatePattern = "yyyyMMdd'.log'",
                    StaticLogFileName = false,
                };
                hierarchy.Root.AddAppender(appender);
                hierarchy.Root.Level = log4net.Core.Level.All;
                hierarchy.Configured = true;
            }
            foreach (IAppender item in hierarchy.GetAppenders())
            {
                if (item is FileAppender fileAppender)
                {
                    fileAppender.File = Path.Combine(folder, appName + "_");
                    fileAppender.AppendToFile = appendToFile;
                    fileAppender.ActivateOptions();
                }
            }
            log = appLog;
        }
    }
}
