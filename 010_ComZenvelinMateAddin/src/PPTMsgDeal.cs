using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Com.Zenvelin.DataModel.PPTMateAddinMsgModels;
using Com.Zenvelin.MateAddin.Dictionaries;
using Com.Zenvelin.MateAddin.Models;
using Com.Zenvelin.MateAddin.Utils;
using Com.Zenvelin.MateAddin.Windows;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard.PPTAddInEvent;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RG.WPF.Chinese;
using RG.WPF.Chinese.Controls;
using RG.WPF.Chinese.Model;
using RG.WPF.English.Model;
using RG.WPF.SolidGeometry.Constans;

namespace Com.Zenvelin.MateAddin
{
    /// <summary>
    /// A running slide show of the PowerPoint add-in and the whiteboard window over it.
    /// </summary>
    public class PPTInfo
    {
        public WhiteBoardWindow WhiteBoardWindow { get; set; }
    }

    /// <summary>
    /// MateAddin's side of the PowerPoint add-in (019): what the add-in sends (OPEN_PPTMATE
    /// {"PPTMateAddinMsgType": PPTToMateAddinMsgModel}, passed on by LoginMain) and what MateAddin
    /// answers (PPTPluginVoice {"PPTMateAddinMsgType": MateAddinToPPTMsgModel}). A whiteboard
    /// window lies over each running show (PPTInfos, by the presentation's key): its pages follow
    /// the slides, its page list shows the slide pictures, and its turns and close go to the show.
    /// </summary>
    public class PPTMsgDeal
    {
        /// <summary>
        /// The slide points per pixel of a four-line letter picture (LetterWindow's ratio).
        /// </summary>
        private const float LetterRatio = 0.42f;

        private static readonly PPTMsgDeal instance = new PPTMsgDeal();

        public static PPTMsgDeal Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// The running shows by key; touched on the UI thread only.
        /// </summary>
        public Dictionary<string, PPTInfo> PPTInfos { get; } = new Dictionary<string, PPTInfo>();

        /// <summary>
        /// Sends the add-in a message about the presentation key ("" for none).
        /// </summary>
        public void SendMateMsgToPPT(string key, MateAddinToPPTMsgTypes type, string message = "")
        {
            MateAddinToPPTMsgModel model = new MateAddinToPPTMsgModel { Key = key, MateAddinMsgType = type, Message = message };
            Dictionary<string, object> msg = new Dictionary<string, object> { { "type", (int)PipeMsgType.PPTPluginVoice }, { "PPTMateAddinMsgType", model } };
            PipeInterfaces.Instances().SendMsg(JsonConvert.SerializeObject(msg));
        }

        /// <summary>
        /// Handles an OPEN_PPTMATE pipe message on the UI thread.
        /// </summary>
        public void DealPPTMsg(string msgParams)
        {
            object modelObj;
            Dictionary<string, object> dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
            if (dic == null || !dic.TryGetValue("PPTMateAddinMsgType", out modelObj) || modelObj == null)
            {
                return;
            }
            PPTToMateAddinMsgModel model = JsonConvert.DeserializeObject<PPTToMateAddinMsgModel>(modelObj.ToString());
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    DealPPTMsg(model);
                }
                catch (Exception ex)
                {
                    LogUtil.Log.Error("DealPPTMsg " + model.PPTMsgType, ex);
                }
            }));
        }

        private void DealPPTMsg(PPTToMateAddinMsgModel model)
        {
            LogUtil.Log.Debug("DealPPTMsg " + model.PPTMsgType + " " + model.Key + " " + model.Message);
            PPTInfo info;
            PPTInfos.TryGetValue(model.Key ?? "", out info);
            switch (model.PPTMsgType)
            {
                case PPTToMateAddinMsgTypes.PPTPLAYSTART:
                    // the add-in (re)connected: it shows the sign-in state MateAddin has
                    DataLayer.Instance.RefleshLoginStatus();
                    break;
                case PPTToMateAddinMsgTypes.PPT_REQUEST_LOGIN_STATUS:
                    DataLayer.Instance.Login();
                    break;
                case PPTToMateAddinMsgTypes.PPT_REQUEST_Logout_STATUS:
                    DataLayer.Instance.PPTLogOut();
                    break;
                case PPTToMateAddinMsgTypes.PPT_REQUEST_CURRENT_OPEN_SAVE_FILE_PATH:
                    // saving to "my resources" needs a signed-in user
                    if (GlobalProperty.Instance.UserInfo.IsEmpty())
                    {
                        DataLayer.Instance.Login();
                    }
                    else
                    {
                        SendMateMsgToPPT(model.Key, MateAddinToPPTMsgTypes.PPTSave);
                    }
                    break;
                case PPTToMateAddinMsgTypes.PPT_SHOW_CLASS_TOOL_WINDOW:
                    ShowClassToolWindow(model.Key, JsonConvert.DeserializeObject<ShowClassToolWindowModel>(model.Message));
                    break;
                case PPTToMateAddinMsgTypes.PPT_SLIDE_SHOW_BEGIN:
                    SlideShowBegin(model.Key, info, JsonConvert.DeserializeObject<PPTSlideShowModel>(model.Message));
                    break;
                case PPTToMateAddinMsgTypes.PPT_SLIDE_SHOW_NEXT_SLIDE:
                    int index = JsonConvert.DeserializeObject<PPTSlideShowModel>(model.Message).SlideIndex;
                    if (info != null && index >= 0 && index < info.WhiteBoardWindow.boardCanvas.SlidesCount)
                    {
                        info.WhiteBoardWindow.boardCanvas.GotoPage(true, index, true);
                    }
                    break;
                case PPTToMateAddinMsgTypes.PPT_SLIDE_THUMB:
                    if (info != null)
                    {
                        PPTSlideShowModel thumb = JsonConvert.DeserializeObject<PPTSlideShowModel>(model.Message);
                        info.WhiteBoardWindow.SetThums(thumb.ThumbPath, thumb.SlideIndex);
                        info.WhiteBoardWindow.HidePageList(false);
                    }
                    break;
                case PPTToMateAddinMsgTypes.PPT_SLIDE_SHOW_END:
                    if (info != null)
                    {
                        // taken out first, so the close does not tell the show to end again
                        PPTInfos.Remove(model.Key);
                        if (info.WhiteBoardWindow.IsVisible && !info.WhiteBoardWindow.IsClosing)
                        {
                            info.WhiteBoardWindow.Close();
                        }
                        PreWhiteBoardManager.Instance.AddWhiteboardWindow(info.WhiteBoardWindow);
                    }
                    break;
            }
        }

        /// <summary>
        /// Puts a whiteboard window (from the pool) over the show: on the screen of the show's
        /// window, which owns it, one page per slide. The add-in is told the window's handle and
        /// asked for the slide pictures (a window used before gets no new Loaded to ask).
        /// </summary>
        private void SlideShowBegin(string key, PPTInfo info, PPTSlideShowModel show)
        {
            if (info == null)
            {
                info = new PPTInfo { WhiteBoardWindow = PreWhiteBoardManager.Instance.GetFreeWhiteboardWindow() };
                PPTInfos[key] = info;
            }
            WhiteBoardWindow window = info.WhiteBoardWindow;
            window.SetContent(new FileContent { Owner = GlobalProperty.Instance.UserInfo.Id.ToString() });
            window.SetPageCount(show.SlideCount);
            window.HidePageList(true);
            window.SetOwner(new IntPtr(show.SlideShowWindowHandle));
            System.Drawing.Rectangle screen = System.Windows.Forms.Screen.FromHandle(new IntPtr(show.SlideShowWindowHandle)).Bounds;
            double scale = DpiUtil.DPI / 96d;
            window.Left = screen.Left / scale;
            window.Top = screen.Top / scale;
            window.Width = screen.Width / scale;
            window.Height = screen.Height / scale;
            window.Show();
            window.Activate();
            MateSlideShowBeginModel begin = new MateSlideShowBeginModel { WhiteBoardWindowHandle = WindowUtil.GetWindowHandle(window).ToInt32() };
            SendMateMsgToPPT(key, MateAddinToPPTMsgTypes.MateSlideShowBegin, JsonConvert.SerializeObject(begin));
            StartPowerPointImage(window, 0);
            // keeps a window ready for the next show
            PreWhiteBoardManager.Instance.CreateWhiteboardWin();
        }

        /// <summary>
        /// Opens the class tool window the ribbon asked for; its insert or cancel goes back to the
        /// presentation key with the request's ClassToolKey.
        /// </summary>
        private void ShowClassToolWindow(string key, ShowClassToolWindowModel model)
        {
            string toolKey = model.ClassToolKey;
            switch (model.ShowClassToolType)
            {
                case ShowClassToolTypes.SHOW_CLASS_TOOL_FOUR_LINES:
                    LetterWindow letter = LetterWindow.Instance;
                    letter.CancelAction = () => CancelClassTool(key, toolKey);
                    letter.InsertAction = (data, path) => InsertClassTool(key, toolKey, ShowClassToolTypes.Letter, path, data, LetterRatio);
                    letter.Show();
                    break;
                case ShowClassToolTypes.SHOW_CLASS_TOOL_GEOMETRY:
                    SolidGeometry geometry = new SolidGeometry(NativeMethods.GetForegroundWindow(), () => CancelClassTool(key, toolKey),
                        (data, path) => InsertClassTool(key, toolKey, GetGeometryInsertType(data), path, data, 0));
                    geometry.Show();
                    break;
                case ShowClassToolTypes.SHOW_CLASS_TOOL_ENGLISH_DICTIONARY:
                    WordControlWindow word = new WordControlWindow();
                    word.wordControl.InsertClick += async (s, e) =>
                    {
                        string data = await word.wordControl.CreateElementScreenshot();
                        InsertClassTool(key, toolKey, ShowClassToolTypes.ECDict, JsonConvert.DeserializeObject<SaveECDictInfo>(data).Path, data, 0);
                        word.Close();
                    };
                    word.wordControl.CancelClick += (s, e) =>
                    {
                        CancelClassTool(key, toolKey);
                        word.Close();
                    };
                    word.Show();
                    break;
                case ShowClassToolTypes.SHOW_CLASS_TOOL_CHINESE_TABLE:
                    // in the companion the card looks its phrases up on the calling thread
                    HanziManager.IsPPT = true;
                    HanziWindow hanzi = new HanziWindow();
                    hanzi.charactersControl.InsertClick += (s, e) =>
                    {
                        // the picture shows the card as it is inserted, without the input box
                        hanzi.charactersControl.Mode = CharacterMode.Show;
                        string data = hanzi.charactersControl.CreateElementScreenshot();
                        InsertClassTool(key, toolKey, ShowClassToolTypes.HanziDict, JsonConvert.DeserializeObject<SaveCharacterInfo>(data).Path, data, 0);
                        hanzi.Close();
                    };
                    hanzi.charactersControl.CancelClick += (s, e) =>
                    {
                        CancelClassTool(key, toolKey);
                        hanzi.Close();
                    };
                    hanzi.Show();
                    break;
                default:
                    LogUtil.Log.Info("ShowClassToolWindow: MateAddin has no window for " + model.ShowClassToolType);
                    break;
            }
        }

        /// <summary>
        /// The insert of a solid: its picture info carries the GeometryType.
        /// </summary>
        private static ShowClassToolTypes GetGeometryInsertType(string info)
        {
            switch (JObject.Parse(info)["Type"].ToObject<GeometryType>())
            {
                case GeometryType.Cone:
                    return ShowClassToolTypes.InsertCone;
                case GeometryType.Cylinder:
                    return ShowClassToolTypes.InsertCylinder;
                default:
                    return ShowClassToolTypes.InsertCube;
            }
        }

        private void InsertClassTool(string key, string toolKey, ShowClassToolTypes type, string imagePath, string data, float ratio)
        {
            MateInsertClassToolModel model = new MateInsertClassToolModel { ShowClassToolType = type, ImagePath = imagePath, Data = data, Ratio = ratio, ClassToolKey = toolKey };
            SendMateMsgToPPT(key, MateAddinToPPTMsgTypes.BeginInsertClassTool, JsonConvert.SerializeObject(model));
        }

        private void CancelClassTool(string key, string toolKey)
        {
            SendMateMsgToPPT(key, MateAddinToPPTMsgTypes.CancelClassTool, JsonConvert.SerializeObject(new MateCancelInsertClassToolModel { ClassToolKey = toolKey }));
        }

        /// <summary>
        /// The key of the show under window; null when it is over none.
        /// </summary>
        private string GetKey(WhiteBoardWindow window)
        {
            return PPTInfos.FirstOrDefault(p => p.Value.WhiteBoardWindow == window).Key;
        }

        private void SendToShow(WhiteBoardWindow window, MateAddinToPPTMsgTypes type, string message)
        {
            string key = GetKey(window);
            if (key != null)
            {
                SendMateMsgToPPT(key, type, message);
            }
        }

        /// <summary>
        /// Asks the show for its slide pictures from index (from 0) on, for the page list.
        /// </summary>
        public void StartPowerPointImage(WhiteBoardWindow window, int index)
        {
            SendToShow(window, MateAddinToPPTMsgTypes.StartLoadPPTThums, index.ToString());
        }

        public void StopPowerPointImage(WhiteBoardWindow window)
        {
            SendToShow(window, MateAddinToPPTMsgTypes.EndLoadPPTThums, string.Empty);
        }

        public void Next(WhiteBoardWindow window)
        {
            SendToShow(window, MateAddinToPPTMsgTypes.ChangePage, "true");
        }

        public void Previous(WhiteBoardWindow window)
        {
            SendToShow(window, MateAddinToPPTMsgTypes.ChangePage, "false");
        }

        /// <summary>
        /// A page turn on the whiteboard turns the show: to slide Index (from 0), else to the next
        /// or previous one. The whiteboard follows when the show reports its new slide.
        /// </summary>
        public void WhiteBoardChangePage(WhiteBoardWindow window, WhiteBoardChangePageEventArgs e)
        {
            SendToShow(window, MateAddinToPPTMsgTypes.ChangePage, e.Index > -1 ? e.Index.ToString() : (e.Next ? "true" : "false"));
        }
    }
}
