using System;

namespace Com.Zenvelin.Extensions
{
    /// <summary>
    /// Tracing to the console. Kept apart from the WPF extensions: code that runs without WPF
    /// (the web clients' streams) calls it.
    /// </summary>
    public static class ObjectExtension
    {
        /// <summary>
        /// Writes the value (or a format with arguments) to the console, for tracing.
        /// </summary>
        public static void WriteToConsoleLine(this object value)
        {
            Console.WriteLine(value);
        }

        public static void WriteToConsoleLine(this object value, string format, params object[] args)
        {
            Console.WriteLine(format, args);
        }
    }
}
