using System;
using Com.Zenvelin.Utils;

namespace SollaRo.Utils
{
    public static class LogUtils
    {
        public static void WriteLog(string message, Exception e)
        {
            // The exception is handed to the logger as an object, so its stack trace is kept.
            LogUtil.Log.Error(message, e);
        }
    }
}
