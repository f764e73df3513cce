using Com.Zenvelin.DataModel;
using Com.Zenvelin.Login;

namespace SollaRo.Dictionaries
{
    /// <summary>
    /// The add-in's view of the sign-in, which LoginMain owns.
    /// </summary>
    public class GlobalProperty
    {
        private static readonly GlobalProperty instance = new GlobalProperty();

        public static GlobalProperty Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// The user LoginMain has signed in; UserModel.Empty while nobody is.
        /// </summary>
        public UserModel UserInfo
        {
            get { return LoginTask.GetLoginTaskInt().UserInfo; }
        }
    }
}
