/*
 * Drives Microsoft Word through NetOffice automation so a document can be shown and paged through.
 * The constructor and OpenFile attach to a running Word or start one and subscribe to its open and
 * close events. OpenFile then opens the file read-only, makes Word visible and reads the page
 * count. When Word reports that this document has opened, the handler walks Word's child windows
 * to find its vertical scroll bar and starts a timer that polls the scroll position. Each change
 * updates SlideIndex (the page at the end of the selection) and ShowIndex (an estimate from the
 * scroll position), and both raise OnPageChange. Closing the document in Word triggers Reset,
 * which drops the references and stops the timer.
 */
#region using

using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using NetOffice.OfficeApi.Enums;
using Com.Zenvelin.Utils;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Com.Zenvelin.Extensions;
using System.Timers;
using Timer = System.Timers.Timer;
using System.Diagnostics;
using System.Linq;
using System.Text;

#endregion

namespace Com.Zenvelin.OpenFile
{
    public class WordOper : FileOperator, IDisposable, IFileOperator
    {
        /// <summary>
        /// The value uses the file dialog filter format: a label, a bar, then patterns separated by
        /// semicolons.
        /// </summary>
        public const string Support = "Word 文档|*.doc;*.docx";

        /// <summary>
        /// The Win32 flag that tells GetScrollInfo the handle is itself a scroll bar control, not a
        /// window with a built-in bar.
        /// </summary>
        private const int SB_CTL = 2;

        /// <summary>
        /// Set by GetWordShowHwnd to the first Word top-level window whose title contains the file
        /// name; cleared by Reset and the close handler.
        /// </summary>
        private IntPtr appWin = IntPtr.Zero;
        public IntPtr WordHwnd => appWin;
        
        int scrollPos = 0;

        public int ScrollPos
        {
            get { return scrollPos; }
            // Only a change does any work. The field is assigned before GetPosSlideIndex runs
            // because that method reads ScrollPos; the timer callback is the writer.
            set
            {
                if (scrollPos != value)
                {
                    scrollPos = value;
                    // Word's page number for the end of the selection, so moving the scroll bar
                    // changes SlideIndex only when the selection itself has moved.
                    SlideIndex = (int)wordDoc.ActiveWindow.Selection.get_Information(WdInformation.wdActiveEndPageNumber);
                    ShowIndex = GetPosSlideIndex();
                }
            }
        }

        public override int SlideIndex
        {
            get => base.SlideIndex;
            // Raises OnPageChange only on a real change; Reset writes base.SlideIndex directly so
            // that setting -1 raises nothing.
            set
            {
                if (SlideIndex != value)
                {    
                    base.SlideIndex = value;                   
                    OnPageChange(EventArgs.Empty);
                }
            }
        }

        int showIndex = 0;

        public int ShowIndex
        {
            get { return showIndex; }
            set {
                // One scroll change can raise OnPageChange twice: once through SlideIndex and once
                // here.
                if (showIndex!=value)
                {
                    showIndex = value;
                    OnPageChange(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// 应用程序调用句柄
        /// </summary>
        private Application wordApp = null;
        private Document wordDoc = null;
        /// <summary>
        /// Makes InitApplication return early after the first success unless forced; Reset clears
        /// it.
        /// </summary>
        private bool bInit = false;

        #region 滚动相关

        private Timer scrollTimer = null;
        private IntPtr frameHwnd = IntPtr.Zero;
        private IntPtr borderHwnd = IntPtr.Zero;
        private IntPtr gridHwnd = IntPtr.Zero;
        private IntPtr scrollBar = IntPtr.Zero;

        private int minPos = 0;
        /// <summary>
        /// minPos, maxPos and trackLength hold the values from the last GetScrollInfo call and are
        /// used by GetPosSlideIndex.
        /// </summary>
        private int maxPos = 0;
        /// <summary>
        /// 滑块大小，应该为 ScrollInfo.nMax - ScrollInfo.nMin+1
        /// </summary>
        private uint trackLength = 0;

        #endregion
        public WordOper()
        {           
            // Up to three attempts. A COMException is logged and retried, any other exception
            // propagates, and success breaks out. If all three fail, no exception is thrown and
            // bInit stays false, so OpenFile's own InitApplication call tries again.
            for (var i = 0; i < 3; ++i)
            {
                try
                {
                    InitApplication();
                }
                catch (COMException comExp)
                {
                    Log.Error($"try InitApplication time : {i}", comExp);
                    Log.Info("ComException Stop");
                    continue;
                }
                catch (Exception)
                {
                    throw;
                }
                break;
            }
        }

        #region NetWord

        public void  UnInit()
        {
            // Stops polling, quits Word without saving, and releases the wrapper; wordApp and
            // bInit keep their values.
            if (scrollTimer != null)
            {
                scrollTimer.Stop();
                scrollTimer = null;
            }

            if (wordApp != null)
            {
                wordApp.Quit(MsoTriState.msoFalse);
                wordApp.Dispose();
            }
        }
        public override void Uinit() => UnInit();
        /// <summary>
        /// 打开文档
        /// </summary>
        /// <param name="filePath"></param>
        public override bool OpenFile(string filePath)
        {
            Log.Info("准备播放Word文档……");

            // Empty or null paths and missing files throw. Reopening the same path returns true
            // without touching Word.
            if (string.IsNullOrEmpty(filePath))
                throw new ArgumentNullException("filePath is Null");

            if (!File.Exists(filePath))
                throw new FileNotFoundException();

            if (FilePath == filePath)
            {
                Log.Info("该Word文档已打开……");
                return true;
            }
            InitApplication();
            // FilePath is set before opening because DocumentOpenEvent compares the opened
            // document's name against it.
            FilePath = filePath;
            var ret = InitFile(filePath);
            // InitFile returns 2 when the first open fails for a reason other than 0x80004005; the
            // page count is then not read, FilePath is cleared and false is returned.
            if (ret == 1)
            {
                Play();
                return true;
            }
            // Clearing the path on failure means a retry with the same file is not taken as
            // already open.
            FilePath = null;
            return false;
        }

        /// <summary>
        /// 关闭文档
        /// </summary>
        public override bool CloseFile()
        {
            // With no document, nothing is done and true is returned. Word is told not to save
            // changes.
            if (wordDoc == null)
                return true;
            try
            {
                wordDoc.Close(MsoTriState.msoFalse);
                //应用程序关闭
                KillCurentWord();
            }
            catch (Exception e)
            {
                Log.Error("CloseFile", e);
                // Only the failure path raises OnFileClosed here; after a normal close, the
                // document's own close event raises it through wordDoc_CloseEvent.
                OnFileClosed(EventArgs.Empty);
            }
            return true;
        }
        /// <summary>
        /// 下滚一页
        /// </summary>
        public override void GoNext()
        {
            try
            {
                // At or past the last page, SlideIndex is pinned to SlideCount and the selection
                // does not move.
                if (SlideIndex >= SlideCount)
                {
                    SlideIndex = SlideCount;
                    return;
                }
                // The target page goes as a string name relative to the current page; for example,
                // SlideIndex 3 sends "4". SlideIndex itself is updated later by the scroll timer,
                // not here.
                wordDoc.ActiveWindow.Selection.GoTo(WdGoToItem.wdGoToPage, WdGoToDirection.wdGoToNext,Type.Missing, ((SlideIndex + 1)+""));
                OnPageChange(EventArgs.Empty);
                
            }
            catch (Exception e)
            {
                Log.Error("GoNext", e);
            }
        }
        /// <summary>
        /// 上滚一页
        /// </summary>
        public override void GoPre()
        {
            try
            {
                // On page 1 or earlier, SlideIndex is pinned to 1. Unlike GoNext, a successful
                // move raises no OnPageChange here.
                if (SlideIndex <= 1)
                {
                    SlideIndex = 1;
                    return;
                }
               
                wordDoc.ActiveWindow.Selection.GoTo(WdGoToItem.wdGoToPage, WdGoToDirection.wdGoToPrevious, Type.Missing, ((SlideIndex - 1) + ""));
            }
            catch (Exception e)
            {
                Log.Error("GoPre", e);
            }
        }

        public void GoBookMark(string bookMark)
        {
            try
            {
                // The selection jumps to the named bookmark, and the text of its first paragraph
                // is logged; any failure is only logged.
                wordDoc.ActiveWindow.Selection.GoTo(WdGoToItem.wdGoToBookmark, Type.Missing, Type.Missing, bookMark);
                Log.Info(wordDoc.ActiveWindow.Selection.Paragraphs[1].Range.Text.ToString());
            }
            catch (Exception ex)
            {
                Log.Error("GoBookMark", ex);
            }
        }

        public override string ThumbImage(int index, string thumbFolder = null)
        {
            try
            {
            }
            catch (Exception e)
            {
                Log.Error("ThumbImage", e);
            }
            return null;
        }

        public override void Reset()
        {
            // Fields are cleared without quitting Word or closing the document: the references and
            // event handlers are simply dropped. base.SlideIndex is used so no page event fires.
            SlideCount = 0;
            base.SlideIndex = -1;
            FilePath = null;
            appWin = IntPtr.Zero;
            bInit = false;
            try
            {
                if (scrollTimer != null)
                {
                    scrollTimer.Stop();
                    scrollTimer = null;
                }

                wordDoc = null;
                if (wordApp != null)
                {
                    wordApp.DocumentOpenEvent -= DocumentOpenEvent;
                    wordApp.DocumentBeforeCloseEvent-= DocumentBeforeCloseEvent;
                    wordApp = null;
                }
            }
            catch (Exception e)
            {
                Log.Error("Word Reset", e);
                // If unsubscribing fails, the reference is still dropped so the next
                // InitApplication starts fresh.
                wordApp = null;
            }
        }
        #endregion

        #region 内部函数

        /// <summary>
        /// 应用程序初始化
        /// </summary>
        public void InitApplication(bool overried = false)
        {
            // A forced call releases the current COM object first; otherwise an existing
            // successful init is reused.
            if (bInit && !overried)
            {
                return;
            }
            if (wordApp != null&&overried)
            {
                Marshal.ReleaseComObject(wordApp);
                wordApp = null;
            }

            Log.Info("启动Word进程……");
            // A running Word instance is attached to if one exists; otherwise a new one is
            // started.
            wordApp = Application.GetActiveInstance();
            if (wordApp == null)
            {
                wordApp = new Application();
            }
            if (wordApp == null)
            {
                Log.Info("打开Word失败，请修复Office安装");
                throw new Exception("打开Word失败，请修复Office安装");
                
            }

            // Handlers are added on each successful init, and Reset removes them.
            wordApp.DocumentOpenEvent += DocumentOpenEvent;
            wordApp.DocumentBeforeCloseEvent += DocumentBeforeCloseEvent;
            bInit = true;
        }
        /// <summary>
        /// 打开word文档
        /// </summary>
        /// <param name="_filePath"></param>
        /// <returns></returns>
        private int InitFile(string _filePath)
        {
            try
            {
                Log.Info("准备打开Word课件……");
                try
                {
                    // The arguments are the file name, then ConfirmConversions off, ReadOnly on
                    // and AddToRecentFiles off.
                    var doc = wordApp.Documents.Open(_filePath, MsoTriState.msoFalse, MsoTriState.msoTrue, MsoTriState.msoFalse);
                    this.wordDoc = doc;
                }
                catch(COMException ce)
                {
                    Log.Error("初次Open失败 错误信息:", ce);
                    // The HRESULT is found by searching the exception text; only this code leads
                    // to the Open2002 retry, with the same options.
                    if (ce.ToString().IndexOf("0x80004005")>-1)//代表文件不兼容
                    {
                        Log.Info("try Open2002");
                        var doc = wordApp.Documents.Open2002(_filePath, MsoTriState.msoFalse, MsoTriState.msoTrue, MsoTriState.msoFalse);
                        this.wordDoc = doc;
                    }else
                    {
                        return 2;
                    }
                }
                if (wordDoc != null)
                {
                    // This subscription lets a close made inside Word reach wordDoc_CloseEvent,
                    // which resets this object.
                    wordDoc.CloseEvent += wordDoc_CloseEvent;
                }
                Log.Info("启动Word进程结束……");
                return 1;
            }
            catch (Exception e)
            {
                Log.Error("InitFile", e);
                if (wordDoc != null)
                {
                    wordDoc.Close();
                    wordDoc = null;
                }
                //关闭应用程序
                if (wordApp != null)
                {
                    wordApp.Quit();
                }
                FilePath = null;
                throw;
            }
            finally
            {
            }
        }

        /// <summary>
        /// 开始Word播放
        /// </summary>
        private bool Play()
        {
            try
            {
                // SlideCount comes from Word's page statistic after the window is shown; on
                // failure FilePath is cleared and the exception rethrown.
                wordApp.Visible = true;
                SlideCount = wordDoc.ComputeStatistics(WdStatistic.wdStatisticPages);
                return true;
            }
            catch (Exception exp)
            {
                Log.Error("Word Play", exp);
                FilePath = null;
                throw;
            }
            finally
            {
            }
        }

        #region 先去获取Word文档的滚动值

        private IntPtr GetWordShowHwnd()
        {
            // The search matches the file name without its extension, so "report.docx" matches any
            // Word window title containing "report".
            appWin = IntPtr.Zero;
            string fileName = Path.GetFileNameWithoutExtension(FilePath);

            var wins = NativeMethods.FindWindows(FileConstants.OfficeWordWindowClassName);

            foreach (var item in wins)
            {
                StringBuilder str = new StringBuilder(1024);
                NativeMethods.GetWindowText(item, str, 1024);
                if (str.ToString().Contains(fileName))
                {
                    appWin = item;
                    break;
                }
            }
            if (appWin == IntPtr.Zero)
            {
                return IntPtr.Zero;
            }

            // The path down is frame, then border, then grid; the scroll bar is a sibling of the
            // grid under the border window. Any missing step returns zero, and fields found before
            // it keep their values.
            frameHwnd = NativeMethods.FindWindowEx(appWin, IntPtr.Zero, "_WwF", null);

            if (frameHwnd == IntPtr.Zero)
            {
                return IntPtr.Zero;
            }

            borderHwnd = NativeMethods.FindWindowEx(frameHwnd, IntPtr.Zero, "_WwB", null);

            if (borderHwnd == IntPtr.Zero)
            {
                return IntPtr.Zero;
            }

            gridHwnd = NativeMethods.FindWindowEx(borderHwnd, IntPtr.Zero, "_WwG", null);

            if (gridHwnd == IntPtr.Zero)
            {
                return IntPtr.Zero;
            }

            scrollBar = NativeMethods.FindWindowEx(borderHwnd, IntPtr.Zero, "NUIScrollbar", "垂直");
            if (scrollBar == IntPtr.Zero)
            {
                return IntPtr.Zero;
            }

            return gridHwnd;
        }

        private int GetWordScrollPos()
        {
            // Returns 0 until a scroll bar handle was found, which GetPosSlideIndex treats as page
            // 1.
            if (scrollBar == IntPtr.Zero)
            {
                return 0;
            }

            var scrollInfo = new SCROLLINFO();
            scrollInfo.cbSize = Marshal.SizeOf(scrollInfo);
            scrollInfo.fMask = (uint)(SIF.SIF_RANGE | SIF.SIF_PAGE | SIF.SIF_POS | SIF.SIF_TRACKPOS);

            // Range, page size and position are read together and cached for the ratio in
            // GetPosSlideIndex.
            NativeMethods.GetScrollInfo(scrollBar, SB_CTL, ref scrollInfo);

            minPos = scrollInfo.nMin;
            maxPos = scrollInfo.nMax;
            trackLength = scrollInfo.nPage;

            return scrollInfo.nPos;
        }

        private void CreateScrollTimer()
        {
            // Without a scroll bar no timer is created, so ScrollPos and ShowIndex never change
            // for this document.
            if (scrollBar == IntPtr.Zero)
            {
                return;
            }

            var scrollInfo = new SCROLLINFO();
            scrollInfo.cbSize = Marshal.SizeOf(scrollInfo);
            scrollInfo.fMask = (uint)(SIF.SIF_RANGE | SIF.SIF_PAGE | SIF.SIF_POS | SIF.SIF_TRACKPOS);

            NativeMethods.GetScrollInfo(scrollBar, SB_CTL, ref scrollInfo);

            maxPos = scrollInfo.nMax;
            // The callback polls the scroll bar at the given 1000 interval and pushes the result
            // through the ScrollPos setter.
            scrollTimer = BasicUtil.SetTimers(() => { ScrollPos = GetWordScrollPos(); }, 1000, true);
        }

        #endregion

        /// <summary>
        /// 获取当前显示页的索引
        /// </summary>
        /// <returns></returns>
        private int GetPosSlideIndex()
        {
            //记录的是页的最大Index，会导致最后页的时候看着会不均匀，但是不影响最后一页
            if (ScrollPos == 0)
            {
                return 1;
            }
            else
            {
                // The position is scaled over the scrollable span, max minus min minus page size
                // plus one. Example: min 0, max 999, page 100, pos 450, 10 pages gives 450/900 =
                // 0.5 and page 5; pos 451 gives 5.01, which rounds up to 6.
                double ratio = (ScrollPos - minPos) * 1.0 / (maxPos - minPos - trackLength + 1);
                return (int)Math.Ceiling(ratio * SlideCount);
            }
        }

       
        /// <summary>
        /// 前置处理，防止因为未关闭之前打开文档导致的两个Word并排
        /// </summary>
        private void KillCurentWord()
        {
            
            // The match is on the main window title being exactly FilePath; other winword
            // processes are left running.
            Process[] wps = Process.GetProcessesByName("winword");

            foreach (Process wpsPro in wps)
            {
                var txt = wpsPro.MainWindowTitle;


                if (txt == FilePath)
                {
                    wpsPro.Kill();
                }
            }

        }
        #endregion

        private void DocumentBeforeCloseEvent(Document Doc, ref bool Cancel)
        {
            try
            {
                // A matching document is recognised, but Cancel is never set, so Word closes it as
                // requested.
                if (Doc != null && (Doc.FullName == FilePath || Doc.FullName.Contains(FilePath)))
                {

                }
            }
            catch (Exception e)
            {

                Log.Error("DocumentBeforeCloseEvent", e);
            }
        }
        private void wordDoc_CloseEvent()
        {
            "wordDoc_CloseEvent".WriteToConsoleLine();
            // OnFileClosed runs before Reset, so handlers can still read FilePath and SlideCount.
            wordDoc = null;
            appWin=IntPtr.Zero;
            OnFileClosed(EventArgs.Empty);
            Reset();
        }
        private void DocumentOpenEvent(Document Doc)
        {
            try
            {
                // The opened document counts as ours if its full name equals FilePath or contains
                // it. Only then are the window handles looked up and the scroll timer started,
                // after OnFileOpened.
                if (Doc != null && (Doc.FullName == FilePath || Doc.FullName.Contains(FilePath)))
                {
                    OnFileOpened(EventArgs.Empty);
                    GetWordShowHwnd();
                    CreateScrollTimer();
                }
            }
            catch (Exception e)
            {
                Log.Error("DocumentOpenEvent", e);
            }
        }

        public void Dispose()
        {
            
        }
    }
}
