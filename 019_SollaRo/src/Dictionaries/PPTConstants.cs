using System.IO;

namespace SollaRo.Dictionaries
{
    public static class PPTConstants
    {
        /// <summary>
        /// The add-in's install folder, which also holds the programs it works with
        /// (LoginMain.exe).
        /// </summary>
        public static string LocalFolder
        {
            get { return Path.GetDirectoryName(typeof(PPTConstants).Assembly.Location); }
        }
    }
}
