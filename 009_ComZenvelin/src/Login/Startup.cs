/*
 * Entry point: when the first argument is exactly "6", it first kills the instance that
 * BasicUtil.RunningInstance returns, then runs InstanceApplicationWrapper with all arguments,
 * logging any exception instead of rethrowing it.
 */
using System;
using Com.Zenvelin.UserTool;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.Login
{
    public class Startup
    {
        [STAThread]
        public static void Main(string[] args)
        {
            try
            {
                if (args.Length > 0 && args[0] == "6")
                {
                    KillAnother();
                }
               
                var app = new InstanceApplicationWrapper();
                app.Run(args);
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error(ex);
            }
        }
      
        private static void KillAnother()
        {
            var anotherInstance = BasicUtil.RunningInstance();

            if (anotherInstance == null) return;
            anotherInstance.Kill();
            // Blocking here means the wrapper starts only after the killed instance has exited.
            anotherInstance.WaitForExit();
        }
    }
}
