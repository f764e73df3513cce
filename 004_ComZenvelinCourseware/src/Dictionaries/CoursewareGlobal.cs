/*
 * Holds the courseware UI's shared state: the login token, the current user, the courseware list,
 * the main window, and flags for stylus, board, screen and upload progress. Most setters raise
 * change notifications through SetPropretyChanged so bound views update. Size and count properties
 * give screen scaling and part-progress figures. The constructor subscribes to network-change
 * events on the event bus, and IsNetError follows the last such event.
 */
using System.Windows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Courseware.ViewModels;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Event;

namespace Com.Zenvelin.Courseware.Dictionaries
{
    public class CoursewareGlobal : NotifyProperty
    {
        private static CoursewareGlobal instance;

        public static CoursewareGlobal Instance
        {
            get
            {
                // The instance is created on the first get, and later gets return that same
                // object.
                if (instance == null)
                {
                    instance = new CoursewareGlobal();
                }

                return instance;
            }
        }

        private string token;
        public string Token
        {
            get { return token; }
            set { token = value; }
        }

        static UserModel coursewareUserModel;
        public static UserModel CoursewareUserModel
        {
            get
            {
                // If no user has been stored, the getter returns UserModel.Empty, so it never
                // returns null.
                if (coursewareUserModel == null)
                {
                    return UserModel.Empty;
                }
                else
                {
                    return coursewareUserModel;
                }
            }
            set
            {
                coursewareUserModel = value;
            }
        }

        CoursewareCollection coursewareModels;
        public CoursewareCollection CoursewareModels
        {
            get
            {
                // An empty collection is created on first read, so callers always get a usable
                // list.
                if (coursewareModels == null)
                {
                    coursewareModels = new CoursewareCollection();
                }
                return coursewareModels;
            }
            set
            {
                if (coursewareModels != value)
                {
                    coursewareModels = value;
                }
                // The notification is raised even when the same collection is assigned again.
                // IsEmpty is notified as well so bindings re-read it, but its field changes only
                // through its own setter.
                SetPropretyChanged(this, nameof(this.CoursewareModels));
                SetPropretyChanged(this, nameof(this.IsEmpty));
            }
        }


        Window mainWindow;

        public Window MainWindow
        {
            get { return mainWindow; }
            set { mainWindow = value; }
        }

        private bool isStylusOver;

        public bool IsStylusOver
        {
            get { return isStylusOver; }
            set
            {
                isStylusOver = value;
                SetPropretyChanged(this, nameof(this.IsStylusOver));
            }
        }

        private bool isEmpty;
        public bool IsEmpty
        {
            get { return isEmpty; }
            set
            {
                isEmpty = value;
                SetPropretyChanged(this, nameof(this.IsEmpty));
            }
        }

        public bool IsScreen
        {
            get
            {
                // Returns true only when GlobalConfig.IsScreen equals true.
                return GlobalConfig.IsScreen == true;
            }
        }

        /// <summary>
        /// 获取主屏幕与1920x1080的缩放比例
        /// </summary>
        public Size MainScale
        {
            get
            {
                double mainWidth = SystemParameters.PrimaryScreenWidth;

                double mainHeight = SystemParameters.PrimaryScreenHeight;

                // WPF reports the screen size in device-independent units. A 1280x720 screen gives
                // (0.667, 0.667), and 3840x2160 gives (2, 2).
                double mainWidthScale = mainWidth / 1920;

                double mainHeightScale = mainHeight / 1080;

                return new Size(mainWidthScale, mainHeightScale);
            }
        }

        /// <summary>
        /// 获取当前网络连接状态
        /// </summary>
        public bool IsNetError { get; private set; }

        int successPartCount;
        public int SuccessPartCount
        {
            get { return successPartCount; }
            set
            {
                successPartCount = value;
                SetPropretyChanged(this, nameof(this.SuccessPartCount));
            }
        }

        /// <summary>
        /// These two counts raise no notifications, unlike SuccessPartCount.
        /// </summary>
        public long TotalPartCount { get; set; }

        public long TotalSuccessPartCount { get; set; }

        bool isBoardOpen;
        public bool IsBoardOpen
        {
            get { return isBoardOpen; }
            set
            {
                isBoardOpen = value;
                SetPropretyChanged(this, nameof(this.IsBoardOpen));
            }
        }

        public CoursewareGlobal()
        {
            // Every constructed instance registers its own handler, not only the shared one.
            EventCore.EventBus.GetInstance().Register<NetChangedEventData>(NegChangedHandle);
        }

        private void NegChangedHandle(object sender, EventCore.IEventData eventData)
        {
            // If the event data is not NetChangedEventData, the cast gives null and IsNetError is
            // left unchanged.
            NetChangedEventData data = eventData as NetChangedEventData;

            if (data != null)
            {
                IsNetError = data.IsError;
            }
        }
    }
}
