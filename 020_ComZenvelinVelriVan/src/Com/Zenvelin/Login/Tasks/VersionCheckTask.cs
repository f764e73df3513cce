using Com.Zenvelin.Constant;
using Com.Zenvelin.NamedPipe;

namespace Com.Zenvelin.Login.Tasks
{
    /// <summary>
    /// The version windows as VelriVan sees them: LoginMain (009, its VersionCheckTask) checks
    /// the version and shows the about and update windows; this asks it to over the pipe.
    /// </summary>
    public class VersionCheckTask
    {
        private static readonly VersionCheckTask instance = new VersionCheckTask();

        private VersionCheckTask()
        {
        }

        public static VersionCheckTask Instance()
        {
            return instance;
        }

        /// <summary>
        /// LoginMain shows its about window over the window with this handle (0: its own place).
        /// </summary>
        public void ShowAboutWindow(int handle)
        {
            PipeInterfaces.Instances().ShowAboutWindow(null, Constants.AboutWindowStartLocation, handle);
        }
    }
}
