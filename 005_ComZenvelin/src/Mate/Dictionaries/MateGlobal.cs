using Com.Zenvelin.DataModel;
using Com.Zenvelin.Mate.WebInteraction;
using Com.Zenvelin.MateFiles.Pages;
using System.Collections.ObjectModel;

namespace Com.Zenvelin.Mate.Dictionaries
{
    /// <summary>
    /// The whiteboard module's shared state: the signed-in user and token, the user's whiteboard
    /// file and the network state.
    /// </summary>
    public class MateGlobal : NotifyProperty
    {
        private static MateGlobal instance;
        public static MateGlobal Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new MateGlobal();
                }
                return instance;
            }
        }

        private UserModel userInfo = UserModel.Empty;
        /// <summary>
        /// The signed-in user; UserModel.Empty while nobody is. Bound by the whiteboard's user panel.
        /// </summary>
        public UserModel UserInfo
        {
            get { return userInfo; }
            set
            {
                userInfo = value ?? UserModel.Empty;
                SetPropretyChanged(this, "UserInfo");
            }
        }

        private FileContent currentFile;
        /// <summary>
        /// The user's whiteboard file, as the server or the offline board last gave it.
        /// </summary>
        public FileContent CurrentFile
        {
            get { return currentFile; }
            set
            {
                if (currentFile != value)
                {
                    currentFile = value;
                    SetPropretyChanged(this, "CurrentFile");
                }
            }
        }

        public ObservableCollection<FileContent> FileContents { get; } = new ObservableCollection<FileContent>();

        public string Token { get; set; }

        public bool IsUpdateWhiteBoard { get; set; }

        /// <summary>
        /// True while the web client's network check finds no network.
        /// </summary>
        public bool IsNetError
        {
            get { return WebInterfaces.Main.IsNetError; }
        }

        private MateGlobal()
        {
        }
    }
}
