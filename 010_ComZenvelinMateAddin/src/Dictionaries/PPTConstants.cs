using System.IO;
using Com.Zenvelin.Constant;

namespace Com.Zenvelin.MateAddin.Dictionaries
{
    public static class PPTConstants
    {
        /// <summary>
        /// Where the head pictures for the PowerPoint ribbon are made ({user id}.png), with a
        /// trailing separator; the add-in reads them from there.
        /// </summary>
        public static string HeadFolder
        {
            get { return Path.Combine(Constants.TempFolder, "head") + Path.DirectorySeparatorChar; }
        }
    }
}
