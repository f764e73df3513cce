/*
 * Keeps a queue of pre-built whiteboard windows so one can be handed out without waiting for
 * construction. CreateWhiteboardWin fills the queue on the UI dispatcher, AddWhiteboardWindow puts
 * windows back, and GetFreeWhiteboardWindow takes the head window or builds a new one before
 * setting its tool and window flags. The singleton and the queue are each created lazily on first
 * property access.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.MateAddin.Windows;
using Com.Zenvelin.Utils;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;

namespace Com.Zenvelin.MateAddin
{
    public class PreWhiteBoardManager
    {
        private static PreWhiteBoardManager instance;
        private readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        // 预先创建好的白板
        private Queue<WhiteBoardWindow> preWhiteboardWindows;

        /// <summary>
        /// 单例
        /// </summary>
        public static PreWhiteBoardManager Instance
        {
            get
            {
                //懒加载
                if (instance == null)
                    instance = new PreWhiteBoardManager();
                return instance;
            }
            set
            {
                instance = value;
            }
        }

        public Queue<WhiteBoardWindow> PreWhiteboardWindows
        {
            get
            {
                if (preWhiteboardWindows == null)
                    preWhiteboardWindows = new Queue<WhiteBoardWindow>();

                return preWhiteboardWindows;
            }
            set
            {
                preWhiteboardWindows = value;
            }
        }

        private PreWhiteBoardManager()
        {
        }

        /// <summary>
        /// 添加预创建好的白板
        /// </summary>
        /// <param name="window"></param>
        public void AddWhiteboardWindow(WhiteBoardWindow window)
        {
            // Null windows are ignored so the queue only ever holds real windows.
            if (window == null)
                return;

            PreWhiteboardWindows.Enqueue(window);
        }

        /// <summary>
        /// 获取预先创建好的白板
        /// </summary>
        /// <returns></returns>
        public WhiteBoardWindow GetFreeWhiteboardWindow()
        {
            WhiteBoardWindow window = null;
            // A head window that is closing is left in the queue rather than removed, and a fresh
            // window is built instead.
            if (PreWhiteboardWindows!= null && PreWhiteboardWindows.Count > 0 && !PreWhiteboardWindows.Peek().IsClosing)
            {
                log.Debug("使用残留的白板");
                window = PreWhiteboardWindows.Dequeue();
            }
            else
            {
                log.Debug("创建新的白板");
                window = new WhiteBoardWindow();
            }
            // IsScreen is a nullable flag: null or true selects the pen tool, and only an explicit
            // false selects the pointer; the two checks never both match.
            if (GlobalConfig.IsScreen == null || GlobalConfig.IsScreen == true)
            {
                window.boardCanvas.SetActiveTool("pen");
            }
            if (GlobalConfig.IsScreen != null && GlobalConfig.IsScreen == false)
            {
                window.boardCanvas.SetActiveTool("pointer");
            }
            // These flags are set on every window handed out, so a reused window is brought back
            // to normal, non-resizable, topmost and hidden from the taskbar.
            window.ResizeMode = ResizeMode.CanMinimize;
            window.WindowState = WindowState.Normal;
            window.ShowInTaskbar = false;
            window.Topmost = true;
            return window;
        }

        /// <summary>
        /// 创建白板页面
        /// </summary>
        public void CreateWhiteboardWin()
        {
            // Task.Run keeps the caller from blocking, while Dispatcher.Invoke moves the work onto
            // the UI thread, where WPF windows must be created.
            Task.Run(() =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Tops the queue up to one window, so nothing is created when a window is
                    // already waiting.
                    while (PreWhiteboardWindows.Count < 1)
                    {
                        WhiteBoardWindow window = new WhiteBoardWindow();
                        PreWhiteboardWindows.Enqueue(window);
                        window.Tag = "Pre";
                    }
                });
            });
        }
    }
}
