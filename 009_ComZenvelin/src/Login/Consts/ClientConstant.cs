using System.IO;
using Com.Zenvelin.Constant;

namespace Com.Zenvelin.Login.Consts
{
    public static class ClientConstant
    {
        /// <summary>
        /// The privacy policy shown from the registration agreement.
        /// </summary>
        public static string REMOTEPRIVACY
        {
            get { return Path.Combine(Constants.LocalFolder, "隐私政策.rtf"); }
        }
    }
}
