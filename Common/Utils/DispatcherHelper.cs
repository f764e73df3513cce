using System.Windows.Threading;

namespace Com.Zenvelin.Utils
{
    public static class DispatcherHelper
    {
        /// <summary>
        /// Runs the UI work queued so far before going on.
        /// </summary>
        public static void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                new DispatcherOperationCallback(f => { ((DispatcherFrame)f).Continue = false; return null; }), frame);
            Dispatcher.PushFrame(frame);
        }
    }
}
