using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel.PPTMateAddinMsgModels;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Utils;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Newtonsoft.Json;
using SollaRo.Models;

namespace SollaRo.Applications
{
    /// <summary>
    /// The add-in's hold on the running PowerPoint: the open presentations and their slide shows,
    /// what LoginMain asks of them, and the messages to MateAddin (OPEN_PPTMATE, which LoginMain
    /// passes on).
    /// </summary>
    public class OfficeApplication : IApplication
    {
        private static readonly object instanceLocker = new object();
        private static OfficeApplication instance;
        private Application application;

        public static OfficeApplication GetInstance()
        {
            lock (instanceLocker)
            {
                if (instance == null)
                {
                    instance = new OfficeApplication();
                }
                return instance;
            }
        }

        /// <summary>
        /// The open presentations the add-in has seen.
        /// </summary>
        public ConcurrentDictionary<Presentation, PPTVariableInfo> PPTVariableInfos { get; } = new ConcurrentDictionary<Presentation, PPTVariableInfo>();

        /// <summary>
        /// Exports slide pictures for MateAddin's page list; null when none was started.
        /// </summary>
        public System.Timers.Timer ThumsTimer { get; set; }

        /// <summary>
        /// True once the add-in is being unloaded.
        /// </summary>
        public bool IsDisposePPTAddIn { get; private set; }

        /// <summary>
        /// The handle of PowerPoint's document window in front.
        /// </summary>
        public IntPtr ActivedWindowHandle
        {
            get { return new IntPtr(application.ActiveWindow.HWND); }
        }

        public void Init(Application app)
        {
            application = app;
            application.AfterPresentationOpen += Application_PresentationOpened;
            application.AfterNewPresentation += Application_PresentationOpened;
            application.PresentationClose += Application_PresentationClose;
            application.SlideShowBegin += Application_SlideShowBegin;
            application.SlideShowNextSlide += Application_SlideShowNextSlide;
            application.SlideShowEnd += Application_SlideShowEnd;
        }

        public void Dispose()
        {
            IsDisposePPTAddIn = true;
            ThumsTimer?.Dispose();
            application.AfterPresentationOpen -= Application_PresentationOpened;
            application.AfterNewPresentation -= Application_PresentationOpened;
            application.PresentationClose -= Application_PresentationClose;
            application.SlideShowBegin -= Application_SlideShowBegin;
            application.SlideShowNextSlide -= Application_SlideShowNextSlide;
            application.SlideShowEnd -= Application_SlideShowEnd;
        }

        public PPTVariableInfo GetPPTVarInfo(Presentation presentation)
        {
            return PPTVariableInfos.GetOrAdd(presentation, p => new PPTVariableInfo(p));
        }

        /// <summary>
        /// key is the PresentationMD5 of the presentation the message is about, "" for none.
        /// </summary>
        public void SendPPTMsgToMateAddin(string key, PPTToMateAddinMsgTypes type, string message)
        {
            PPTToMateAddinMsgModel model = new PPTToMateAddinMsgModel { Key = key, PPTMsgType = type, Message = message };
            Dictionary<string, object> dic = new Dictionary<string, object> { { "type", (int)PipeMsgType.OPEN_PPTMATE }, { "PPTMateAddinMsgType", model } };
            PipeInterfaces.Instances().SendMsg(JsonConvert.SerializeObject(dic));
        }

        /// <summary>
        /// Asks MateAddin to open a class tool window for the presentation in front. A picture
        /// given to be edited is hidden until the tool's insert replaces it or its cancel shows
        /// it again.
        /// </summary>
        public void ShowClassToolWindow(ShowClassToolWindowModel model, Shape editShape)
        {
            PPTVariableInfo info = GetPPTVarInfo(application.ActivePresentation);
            model.ClassToolKey = Guid.NewGuid().ToString("N");
            if (editShape != null)
            {
                editShape.Visible = MsoTriState.msoFalse;
                info.EditClassToolShapes[model.ClassToolKey] = editShape;
            }
            SendPPTMsgToMateAddin(info.PresentationMD5, PPTToMateAddinMsgTypes.PPT_SHOW_CLASS_TOOL_WINDOW, JsonConvert.SerializeObject(model));
        }

        /// <summary>
        /// The slide shown in the document window in front.
        /// </summary>
        public Slide GetSelectedSilde()
        {
            return application.ActiveWindow.View.Slide;
        }

        /// <summary>
        /// Exports the pictures of the show's slides from index (from 0) on, one every 100 ms on
        /// PowerPoint's thread, to ThumbsFolder\{PresentationMD5}\{index}.png and sends each to
        /// MateAddin. A new call replaces a running export.
        /// </summary>
        public void StartPowerPointImage(SlideShowWindow window, int index)
        {
            ThumsTimer?.Dispose();
            Presentation presentation = window.Presentation;
            string key = GetPPTVarInfo(presentation).PresentationMD5;
            string folder = Path.Combine(Constants.ThumbsFolder, key);
            FileUtil.CreateDirectory(folder);
            System.Timers.Timer timer = new System.Timers.Timer(100);
            timer.Elapsed += (sender, e) =>
            {
                try
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (index >= presentation.Slides.Count)
                        {
                            timer.Stop();
                            return;
                        }
                        string file = Path.Combine(folder, index + ".png");
                        presentation.Slides[index + 1].Export(file, "PNG");
                        SendPPTMsgToMateAddin(key, PPTToMateAddinMsgTypes.PPT_SLIDE_THUMB, JsonConvert.SerializeObject(new PPTSlideShowModel { SlideIndex = index, ThumbPath = file }));
                        index++;
                    });
                }
                catch (Exception ex)
                {
                    timer.Stop();
                    LogUtil.Log.Error("StartPowerPointImage", ex);
                }
            };
            ThumsTimer = timer;
            timer.Start();
        }

        /// <summary>
        /// Shows slide index (from 0) in the running show.
        /// </summary>
        public void GotoPage(int index)
        {
            PlayingWindow()?.View.GotoSlide(index + 1);
        }

        public void Next()
        {
            PlayingWindow()?.View.Next();
        }

        public void Pre()
        {
            PlayingWindow()?.View.Previous();
        }

        /// <summary>
        /// Starts the show of the open presentation fullName, or of the one in front when none
        /// has that name.
        /// </summary>
        public void StartPlay(string fullName)
        {
            (Find(fullName) ?? application.ActivePresentation).SlideShowSettings.Run();
        }

        /// <summary>
        /// Ends the show of the presentation fullName, or every show when isAll. LoginMain hears
        /// of each end from the show's StopPlayed notice (Application_SlideShowEnd), isReply or
        /// not.
        /// </summary>
        public void StopPlay(string fullName, bool isReply, bool isAll)
        {
            foreach (PPTVariableInfo info in PPTVariableInfos.Values)
            {
                if (info.PPTSlideShowWindow != null && (isAll || info.PPTPresentation.FullName == fullName))
                {
                    info.PPTSlideShowWindow.View.Exit();
                }
            }
        }

        /// <summary>
        /// Tells LoginMain about the presentation in front; with none open the names are empty.
        /// </summary>
        public void ReplyBasicInfo()
        {
            SendPPTInfo(PPTActionType.ResoponseInfo, application.Presentations.Count > 0 ? application.ActivePresentation : null);
        }

        /// <summary>
        /// Brings the window of the open presentation fullName to the front.
        /// </summary>
        public void ActivePPT(string fullName)
        {
            Find(fullName)?.Windows[1].Activate();
        }

        public void MinimizePPT()
        {
            application.WindowState = PpWindowState.ppWindowMinimized;
        }

        /// <summary>
        /// An Info4Pipe for LoginMain under "PPT" (the pipe's PPT_MSG, marked as a notice): the
        /// presentation's name, key and slide count, and the slide its show shows (from 1; -1
        /// without a show).
        /// </summary>
        private void SendPPTInfo(PPTActionType type, Presentation presentation)
        {
            Info4Pipe info4Pipe = new Info4Pipe { InfoActionType = type, FullName = "", MD5 = "", CurPageIndex = -1 };
            if (presentation != null)
            {
                PPTVariableInfo info = GetPPTVarInfo(presentation);
                info4Pipe.FullName = presentation.FullName;
                info4Pipe.MD5 = info.PresentationMD5;
                info4Pipe.TotalPageCount = presentation.Slides.Count;
                info4Pipe.CurPageIndex = info.PPTSlideShowWindow?.View.Slide?.SlideIndex ?? -1;
            }
            Dictionary<string, object> dic = new Dictionary<string, object> { { "type", 0x1000 | (int)PipeMsgType.PPT_MSG }, { "PPT", info4Pipe } };
            PipeInterfaces.Instances().SendMsg(JsonConvert.SerializeObject(dic));
        }

        private SlideShowWindow PlayingWindow()
        {
            return PPTVariableInfos.Values.Select(p => p.PPTSlideShowWindow).FirstOrDefault(w => w != null);
        }

        private Presentation Find(string fullName)
        {
            foreach (Presentation presentation in application.Presentations)
            {
                if (presentation.FullName == fullName)
                {
                    return presentation;
                }
            }
            return null;
        }

        private void Application_PresentationOpened(Presentation Pres)
        {
            GetPPTVarInfo(Pres);
        }

        private void Application_PresentationClose(Presentation Pres)
        {
            PPTVariableInfos.TryRemove(Pres, out _);
        }

        /// <summary>
        /// MateAddin puts its whiteboard over the show: it gets the show's window and slide count.
        /// LoginMain hears Played, Paged on each slide and StopPlayed, for the phone's remote.
        /// </summary>
        private void Application_SlideShowBegin(SlideShowWindow Wn)
        {
            PPTVariableInfo info = GetPPTVarInfo(Wn.Presentation);
            info.PPTSlideShowWindow = Wn;
            SendPPTMsgToMateAddin(info.PresentationMD5, PPTToMateAddinMsgTypes.PPT_SLIDE_SHOW_BEGIN, JsonConvert.SerializeObject(new PPTSlideShowModel { SlideShowWindowHandle = Wn.HWND, SlideCount = Wn.Presentation.Slides.Count }));
            SendPPTInfo(PPTActionType.Played, Wn.Presentation);
        }

        private void Application_SlideShowNextSlide(SlideShowWindow Wn)
        {
            PPTVariableInfo info = GetPPTVarInfo(Wn.Presentation);
            SendPPTMsgToMateAddin(info.PresentationMD5, PPTToMateAddinMsgTypes.PPT_SLIDE_SHOW_NEXT_SLIDE, JsonConvert.SerializeObject(new PPTSlideShowModel { SlideShowWindowHandle = Wn.HWND, SlideCount = Wn.Presentation.Slides.Count, SlideIndex = Wn.View.Slide.SlideIndex - 1 }));
            SendPPTInfo(PPTActionType.Paged, Wn.Presentation);
        }

        private void Application_SlideShowEnd(Presentation Pres)
        {
            PPTVariableInfo info = GetPPTVarInfo(Pres);
            info.PPTSlideShowWindow = null;
            SendPPTMsgToMateAddin(info.PresentationMD5, PPTToMateAddinMsgTypes.PPT_SLIDE_SHOW_END, string.Empty);
            SendPPTInfo(PPTActionType.StopPlayed, Pres);
        }
    }
}
