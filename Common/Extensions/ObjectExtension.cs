using System;

namespace Com.Zenvelin.Extensions
{
    public static class ObjectExtension
    {
        /// <summary>
        /// Writes the value as a line to the console (the debug output of the programs).
        /// </summary>
        public static void WriteToConsoleLine(this object value)
        {
            Console.WriteLine(value);
        }
    }
}
