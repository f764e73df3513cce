using System.IO;

namespace RG.WPF.Toolkit.Properties
{
    /// <summary>
    /// The toolkit's sounds, embedded in the assembly. Each read gives a new stream from the
    /// start of the sound.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The warning played when a countdown reaches its last ten seconds.
        /// </summary>
        internal static UnmanagedMemoryStream timer_down_ten
        {
            get { return GetStream("timer_down_ten.wav"); }
        }

        /// <summary>
        /// The sound played when a countdown ends.
        /// </summary>
        internal static UnmanagedMemoryStream timer_down_over
        {
            get { return GetStream("timer_down_over.wav"); }
        }

        private static UnmanagedMemoryStream GetStream(string name)
        {
            return (UnmanagedMemoryStream)typeof(Resources).Assembly.GetManifestResourceStream("RG.WPF.Toolkit.Resources." + name);
        }
    }
}
