/*
 * Turns messages that arrive over a named pipe from the Mate add-in into actions in PowerPoint:
 * the ribbon login state, saving, maximizing the window, slideshow control, thumbnail loading and
 * inserting class-tool shapes. Initial registers PipeHandler with the pipe singleton and Dispose
 * removes it, so messages are only handled between those two calls. PipeHandler clears the EXIT
 * flag from the message type and, for PPTPluginVoice, parses the JSON payload into a
 * MateAddinToPPTMsgModel and passes it to DealMateAddinMsg. That method looks up the presentation
 * whose PresentationMD5 equals the model's Key in the shared OfficeApplication state, then runs
 * the step for that message type, mostly through the WPF dispatcher. Exceptions stop in
 * PipeHandler's catch and are logged, not returned to the pipe.
 */
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel.PPTMateAddinMsgModels;
using Com.Zenvelin.MyMessage;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Utils;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Tools.Ribbon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SollaRo.Models;
using SollaRo.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;

namespace SollaRo.Applications
{
    public class MateAddinMsgDealHelper : IDisposable
    {
        public MateAddinMsgDealHelper()
        {

        }
        /// <summary>
        /// Must run before any Mate message can be handled, since this registration is the only
        /// path by which PipeHandler gets called.
        /// </summary>
        public void Initial()
        {
            LogUtil.Log.Info(string.Format($"MateAddinMsgDealHelper Ini.."));
            PipeInterfaces.Instances().Register(PipeHandler);
        }
        public void Dispose()
        {
            // Passes the same instance method as Initial, so the delegate made here compares equal
            // to the registered one and can be matched for removal.
            PipeInterfaces.Instances().UnRegister(PipeHandler);
            LogUtil.Log.Info(string.Format($"MateAddinMsgDealHelper Disposed"));
        }
        /// <summary>
        /// Pipe callback. It handles only PPTPluginVoice and ignores every other type, and it
        /// always returns an empty string as the reply, whether the message was handled, ignored or
        /// failed.
        /// </summary>
        private string PipeHandler(object sender, int type, string msgParams)
        {
            try
            {
                // The EXIT bit is masked off before the switch, so a type sent as PPTPluginVoice |
                // EXIT is still handled as PPTPluginVoice. A type without that bit is used
                // unchanged.
                PipeMsgType msg = (PipeMsgType)((type & (int)PipeMsgType.EXIT) == (int)PipeMsgType.EXIT ? (type & ~(int)PipeMsgType.EXIT) : type);
                MateAddinToPPTMsgModel pPTModel;
                switch (msg)
                {
                    //接受到Mate插件的消息
                    case PipeMsgType.PPTPluginVoice:
                        pPTModel = GetWBOperateModelByMsg(msgParams);
                        DealMateAddinMsg(pPTModel);
                        break;
                }
            }
            catch (Exception ex)
            {
                // This also catches exceptions from the handlers below that have no try of their
                // own, for example a failed image load in PPTLogin or a throw inside a
                // Dispatcher.Invoke lambda, because Invoke rethrows them on this thread.
                LogUtil.Log.Error(string.Format($"MateAddinMsgDealHelper Error: {ex.GetBaseException()?.ToString()}"));
            }
            return "";
        }
        #region 消息获取和解析
        /// <summary>
        /// Returns null for empty input, for bad JSON, or when the payload has no non-null
        /// "PPTMateAddinMsgType" entry. DealMateAddinMsg then logs the null and stops.
        /// </summary>
        private MateAddinToPPTMsgModel GetWBOperateModelByMsg(string msgParams)
        {
            if (string.IsNullOrEmpty(msgParams))
            {
                return null;
            }
            try
            {
                LogUtil.Log.Info("MateAddin GetPPTOperateModelByMsg msgParams: " + msgParams);
                // The outer payload is read as a loose dictionary. The model is nested under one
                // key, so it is parsed in two passes.
                var dict = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
                if (dict.ContainsKey("PPTMateAddinMsgType") && dict["PPTMateAddinMsgType"] != null)
                {
                    // The nested value comes back as a generic object. ToString turns it back into
                    // JSON text so it can be deserialized a second time into the typed model.
                    return JsonConvert.DeserializeObject<MateAddinToPPTMsgModel>(dict["PPTMateAddinMsgType"].ToString());
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error($@"GetWBOperateModelByMsg Error: {ex.GetBaseException().ToString()}");
            }
            return null;
        }
        #endregion

        #region 插件登录
        /// <summary>
        /// Sets the ribbon's login button and user menu from a PPTLoginModel carried in Message. It
        /// needs no matching presentation, which is why DealMateAddinMsg calls it before the Key
        /// lookup.
        /// </summary>
        private void PPTLogin(MateAddinToPPTMsgModel pPTModel)
        {
            PPTLoginModel loginModel = JsonConvert.DeserializeObject<PPTLoginModel>(pPTModel.Message);
            var ribbon = Globals.Ribbons.MateRibbon;
            // A logged-in state hides the login button and shows the user menu. Any other state
            // does the reverse.
            if (loginModel.IsLogin)
            {
                ribbon.login.Visible = false;
                ribbon.userMenu.Visible = true;
                // The previous menu image is disposed only when the sender asks for a reload.
                // Otherwise the old bitmap is left as it is when it is replaced below.
                if (loginModel.IsReLoadImage)
                {
                    ribbon.userMenu.Image?.Dispose();
                }
                ribbon.userMenu.Label = loginModel.LabelName;
                ribbon.userMenu.ScreenTip = loginModel.ScreenTip;
                if (string.IsNullOrEmpty(loginModel.HeadFilePath))
                {
                    // With no avatar path, the bundled img_flag resource is used.
                    ribbon.userMenu.Image = global::SollaRo.Properties.Resources.img_flag;
                }
                else
                {
                    // A copy of the bitmap built from the stream is kept by the ribbon, so it does
                    // not depend on the stream once that is closed. The PNG copy written to the
                    // memory stream is never read.
                    using (FileStream fs = new FileStream(loginModel.HeadFilePath, FileMode.Open))
                    {
                        Bitmap bitmap;
                        using (Bitmap source = new Bitmap(fs))
                        {
                            bitmap = new Bitmap(source);
                        }
                        MemoryStream ms = new MemoryStream();
                        bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                        ribbon.userMenu.Image = bitmap;
                        ms.Close();
                        ms.Dispose();
                        fs.Dispose();
                        fs.Close();
                    }
                }
            }
            else
            {
                ribbon.login.Visible = true;
                ribbon.userMenu.Visible = false;
            }
        }
        /// <summary>
        /// Puts the ribbon in its logged-out state the same way the not-logged-in branch of
        /// PPTLogin does.
        /// </summary>
        private void PPTLogOut()
        {
            Globals.Ribbons.MateRibbon.login.Visible = true;
            Globals.Ribbons.MateRibbon.userMenu.Visible = false;
        }
        #endregion
        #region 保存到云端
        /// <summary>
        /// Saves the presentation to its current path. The pipe is asked to upload the file only
        /// when that path is outside the folder from Constants.GetMyResourceFolder(0L). Both paths
        /// show the same success tip. Any exception, including from Save, shows a retry tip
        /// instead.
        /// </summary>
        private void PPTSave(PPTVariableInfo pPTVariableInfo)
        {
            try
            {
                pPTVariableInfo.PPTPresentation.Save();
                string filePath = pPTVariableInfo.PPTPresentation.FullName;
                LogUtil.Log.Debug($"点击保存到我的资源: {filePath}");
                // This is a plain substring test, so a path that contains the resource folder path
                // anywhere is treated as already inside it and is not sent.
                if (pPTVariableInfo.PPTPresentation.FullName.Contains(Constants.GetMyResourceFolder(0L)))
                {
                    TipWindow.Show("同步成功");
                }
                else
                {
                    PipeInterfaces.Instances().SendPPTSaveToCloud(filePath);
                    TipWindow.Show("同步成功");
                }

            }
            catch (Exception ex)
            {
                TipWindow.Show("同步失败，请重试");
                LogUtil.Log.Error($"SaveToCloud: " + ex.ToString());
            }
        }
        #endregion

        #region PPT窗口最大化显示并激活
        /// <summary>
        /// Sets the container window to maximized on the dispatcher thread and does nothing if
        /// there is no container window. No other activation step is done here.
        /// </summary>
        private void PPTMaxShowAndActive(PPTVariableInfo pPTVariableInfo)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                if (pPTVariableInfo.PPTContainerWindow != null)
                {
                    pPTVariableInfo.PPTContainerWindow.WindowState = WindowState.Maximized;
                }
            });
        }
        #endregion

        #region 消息处理
        /// <summary>
        /// Checks run in a fixed order. First the model must be non-null. Then at least one
        /// presentation must be tracked. Login and logout are handled next because they need no
        /// presentation. Only after that is a presentation looked up by Key, and only a match
        /// reaches the switch.
        /// </summary>
        private void DealMateAddinMsg(MateAddinToPPTMsgModel pPTModel)
        {
            if (pPTModel == null)
            {
                LogUtil.Log.Info("DealMateAddinMsg pPTModel Is Null");
                return;
            }
            if (!OfficeApplication.GetInstance().PPTVariableInfos.Any())
            {
                LogUtil.Log.Info("DealMateAddinMsg PPTVariableInfos.Count < 0");
                return;
            }
            //登录
            if (pPTModel.MateAddinMsgType == MateAddinToPPTMsgTypes.MateLogin)
            {
                PPTLogin(pPTModel);
                return;
            }
            //退出登录
            if (pPTModel.MateAddinMsgType == MateAddinToPPTMsgTypes.MateLogOut)
            {
                PPTLogOut();
                return;
            }
            // FirstOrDefault on key/value pairs returns a default pair when nothing matches, and
            // its Value is null. The null check below therefore covers a Key that matches no
            // presentation. If several match, the first in enumeration order is used.
            var pptInfos = OfficeApplication.GetInstance().PPTVariableInfos.Where(p => p.Value.PresentationMD5 == pPTModel.Key);
            PPTVariableInfo pPTVariableInfo = pptInfos.FirstOrDefault().Value;
            if (pPTVariableInfo == null)
            {
                LogUtil.Log.Info("DealMateAddinMsg pPTVariableInfo Is Null");
                return;
            }
            switch (pPTModel.MateAddinMsgType)
            {
                //妙播幻灯片播放开始
                case MateAddinToPPTMsgTypes.MateSlideShowBegin:
                    MateSlideShowBeginModel sBm = JsonConvert.DeserializeObject<MateSlideShowBeginModel>(pPTModel.Message);
                    // Stores the whiteboard window handle from the message on this presentation's
                    // shared info object, where other code can read it.
                    pPTVariableInfo.CurrentWhiteboardHandle = sBm.WhiteBoardWindowHandle;
                    break;
                //妙播幻灯片播放结束
                case MateAddinToPPTMsgTypes.MateSlideShowEnd:
                    // Dispatcher.Invoke runs the lambda on the WPF application's dispatcher thread
                    // and blocks until it finishes. The slideshow and shape calls below all go
                    // through it.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (pPTVariableInfo.PPTSlideShowWindow != null)
                        {
                            pPTVariableInfo.PPTSlideShowWindow.View.Exit();
                        }
                        else
                        {
                            LogUtil.Log.Info("SlideShowEnd pPTVariableInfo.PPTSlideShowWindow Is Null");
                        }
                    });
                    break;
                //开始加载图片预览
                case MateAddinToPPTMsgTypes.StartLoadPPTThums:
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (pPTVariableInfo.PPTSlideShowWindow != null)
                        {
                            // Message is parsed as an integer and passed on. A non-numeric value
                            // throws here, inside Invoke, and the exception is logged by
                            // PipeHandler.
                            OfficeApplication.GetInstance().StartPowerPointImage(pPTVariableInfo.PPTSlideShowWindow, System.Convert.ToInt32(pPTModel.Message));
                        }
                        else
                        {
                            LogUtil.Log.Info("StartLoadPPTThums pPTVariableInfo.PPTSlideShowWindow Is Null");
                        }
                    });
                    break;
                //结束加载图片预览
                case MateAddinToPPTMsgTypes.EndLoadPPTThums:
                    // The timer is stopped, disposed and set to null in that order, so a repeated
                    // end message finds null and does nothing.
                    if (OfficeApplication.GetInstance().ThumsTimer != null)
                    {
                        OfficeApplication.GetInstance().ThumsTimer.Stop();
                        OfficeApplication.GetInstance().ThumsTimer.Dispose();
                        OfficeApplication.GetInstance().ThumsTimer = null;
                    }
                    break;
                //插入ED
                case MateAddinToPPTMsgTypes.BeginInsertClassTool:
                    // Message holds the tool type, the image path, the data, the ratio, the base
                    // height and the ClassToolKey of any shape being edited.
                    MateInsertClassToolModel insertHanzi = JsonConvert.DeserializeObject<MateInsertClassToolModel>(pPTModel.Message);
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            // Brings the application that owns the selected slide to the front
                            // before the shape helpers act on it.
                            OfficeApplication.GetInstance().GetSelectedSilde().Application.Activate();
                            bool isInsert = false;
                            switch (insertHanzi.ShowClassToolType)
                            {
                                case ShowClassToolTypes.HanziDict:
                                    isInsert = ShapeTools.InsertHanzi(insertHanzi.ImagePath, insertHanzi.Data, insertHanzi.Ratio, insertHanzi.BaseHeight);
                                    break;
                                case ShowClassToolTypes.ECDict:
                                    isInsert = ShapeTools.InsertECDict(insertHanzi.ImagePath, insertHanzi.Data, insertHanzi.Ratio, insertHanzi.BaseHeight);
                                    break;
                                case ShowClassToolTypes.Letter:
                                    isInsert = ShapeTools.InsertLetter(insertHanzi.ImagePath, insertHanzi.Data, insertHanzi.Ratio, insertHanzi.BaseHeight);
                                    break;
                                case ShowClassToolTypes.InsertCone:
                                    isInsert = ShapeTools.InsertCone(insertHanzi.ImagePath, insertHanzi.Data, insertHanzi.Ratio, insertHanzi.BaseHeight);
                                    break;
                                case ShowClassToolTypes.InsertCube:
                                    isInsert = ShapeTools.InsertCube(insertHanzi.ImagePath, insertHanzi.Data, insertHanzi.Ratio, insertHanzi.BaseHeight);
                                    break;
                                case ShowClassToolTypes.InsertCylinder:
                                    isInsert = ShapeTools.InsertCylinder(insertHanzi.ImagePath, insertHanzi.Data, insertHanzi.Ratio, insertHanzi.BaseHeight);
                                    break;
                            }
                            // EditClassToolShapes maps a key to the existing shape being replaced.
                            // On failure that shape is made visible and selected again. On success
                            // it is deleted so the new shape takes its place. Both paths remove
                            // the key, and a key with no entry means a fresh insert with nothing
                            // to restore.
                            if (!isInsert)
                            {
                                if (pPTVariableInfo.EditClassToolShapes.ContainsKey(insertHanzi.ClassToolKey))
                                {
                                    if (pPTVariableInfo.EditClassToolShapes[insertHanzi.ClassToolKey] != null)
                                    {
                                        pPTVariableInfo.EditClassToolShapes[insertHanzi.ClassToolKey].Visible = Microsoft.Office.Core.MsoTriState.msoTrue;
                                        pPTVariableInfo.EditClassToolShapes[insertHanzi.ClassToolKey].Select();
                                    }
                                    pPTVariableInfo.EditClassToolShapes.Remove(insertHanzi.ClassToolKey);
                                }
                                // The failure message is shown only after the old shape has been
                                // restored.
                                MateMessageBox.Show("添加失败", "");
                            }
                            else
                            {
                                if (pPTVariableInfo.EditClassToolShapes.ContainsKey(insertHanzi.ClassToolKey))
                                {
                                    if (pPTVariableInfo.EditClassToolShapes[insertHanzi.ClassToolKey] != null)
                                    {
                                        pPTVariableInfo.EditClassToolShapes[insertHanzi.ClassToolKey].Delete();
                                    }
                                    pPTVariableInfo.EditClassToolShapes.Remove(insertHanzi.ClassToolKey);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogUtil.Log.Info($@"InsertClassTool Error: {ex.GetBaseException()?.ToString()}");
                        }
                    });
                    break;
                // Cancels an edit. It does nothing unless the key is tracked. Otherwise the
                // original shape is made visible and selected again, the same as on a failed
                // insert, and the key is dropped.
                case MateAddinToPPTMsgTypes.CancelClassTool:
                    MateCancelInsertClassToolModel cancel = JsonConvert.DeserializeObject<MateCancelInsertClassToolModel>(pPTModel.Message);
                    if (pPTVariableInfo.EditClassToolShapes.ContainsKey(cancel.ClassToolKey))
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            try
                            {
                                OfficeApplication.GetInstance().GetSelectedSilde().Application.Activate();
                                if (pPTVariableInfo.EditClassToolShapes[cancel.ClassToolKey] != null)
                                {
                                    pPTVariableInfo.EditClassToolShapes[cancel.ClassToolKey].Visible = Microsoft.Office.Core.MsoTriState.msoTrue;
                                    pPTVariableInfo.EditClassToolShapes[cancel.ClassToolKey].Select();
                                }
                                pPTVariableInfo.EditClassToolShapes.Remove(cancel.ClassToolKey);
                            }
                            catch (Exception ex)
                            {
                                LogUtil.Log.Info($@"CancelClassTool Error: {ex.GetBaseException()?.ToString()}");
                            }
                        });
                    }
                    break;
                case MateAddinToPPTMsgTypes.ChangePage:
                    // Message is "true" for the next slide, "false" for the previous slide, or a
                    // zero-based slide index. It is lower-cased so that "True" and "False" also
                    // match.
                    var pageMessage = pPTModel.Message;
                    // An empty message ends DealMateAddinMsg here without touching the slideshow.
                    if (string.IsNullOrEmpty(pPTModel.Message)) return;
                    pageMessage = pageMessage.ToLower();
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            if (pPTVariableInfo.PPTSlideShowWindow == null) return;
                            switch (pageMessage)
                            {
                                //下一页
                                case "true":
                                    // NextDateTime is stamped only when a move is possible. For
                                    // example, on slide 3 of 10 "true" stamps it, but on slide 10
                                    // of 10 it does not, although Next is still called.
                                    if (pPTVariableInfo.PPTSlideShowWindow.View.Slide.SlideIndex < pPTVariableInfo.PPTSlideShowWindow.Presentation.Slides.Count)
                                    {
                                        pPTVariableInfo.NextDateTime = DateTime.Now;
                                    }
                                    pPTVariableInfo.PPTSlideShowWindow.View.Next();
                                    break;
                                //上一页
                                case "false":
                                    if (pPTVariableInfo.PPTSlideShowWindow.View.Slide.SlideIndex > 1)
                                    {
                                        pPTVariableInfo.NextDateTime = DateTime.Now;
                                    }
                                    pPTVariableInfo.PPTSlideShowWindow.View.Previous();
                                    break;
                                default:
                                    // The index is zero-based. "0" goes to slide 1 and "4" goes to
                                    // slide 5. Text that is not an integer is logged and the slide
                                    // stays where it is.
                                    int index = 0;
                                    if (int.TryParse(pageMessage, out index))
                                    {
                                        pPTVariableInfo.NextDateTime = DateTime.Now;
                                        pPTVariableInfo.PPTSlideShowWindow?.View.GotoSlide(index + 1);
                                    }
                                    else
                                    {
                                        LogUtil.Log.Error($@"WhiteBoardChangePage Error result is : {pageMessage}");
                                    }
                                    break;
                            }
                            // After any page change the slideshow window is activated and keyboard
                            // focus is set on its HWND, so focus returns to the show.
                            pPTVariableInfo.PPTSlideShowWindow?.Activate();
                            if (pPTVariableInfo.PPTSlideShowWindow != null)
                            {
                                NativeMethods.SetFocus((IntPtr)pPTVariableInfo.PPTSlideShowWindow.HWND);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogUtil.Log.Info($@"WhiteBoardChangePage Error: {ex.GetBaseException()?.ToString()}");
                        }
                    });
                    break;
                case MateAddinToPPTMsgTypes.PPTSave:
                    // Saving happens on the pipe thread, not through the dispatcher.
                    PPTSave(pPTVariableInfo);
                    break;
                case MateAddinToPPTMsgTypes.PPTMaxShowAndActive:
                    PPTMaxShowAndActive(pPTVariableInfo);
                    break;
            }

        }
        #endregion
    }
}
