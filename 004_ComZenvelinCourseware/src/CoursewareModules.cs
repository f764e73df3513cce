/*
 * Plugs the courseware library into the host as a content module and connects it to the host's
 * event bus. Init does its work once per init cycle: it starts loading FFmpeg in the background,
 * registers the token and user handlers, and then builds the file list view. A token can arrive
 * through SetInfo or through the ModuleInfo event, and either way it is stored in CoursewareGlobal
 * and passed to the web interface. A user change either disposes the view or reloads its data.
 * UnInit unregisters the handlers so that Init can run again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.Courseware.WebInteraction;
using Com.Zenvelin.DataModel;
using System.Runtime.InteropServices;
using Com.Zenvelin.Constant;
using EventCore;
using System.IO;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.Courseware.UIContent;
using Com.Zenvelin.Courseware.Dictionaries;
using Com.Zenvelin.Utils;
using log4net;
using Newtonsoft.Json;
using Com.Zenvelin.Courseware.ViewModels;
using FFmpeg.AutoGen;
using Unosquare.FFME;
using Com.Zenvelin.Extensions;

namespace Com.Zenvelin.Courseware
{
    [Guid("3C33219E-588B-4620-8774-9B40407F0528")]
    [Module]
    public class CoursewareModules : ContentModule
    {
        private FileListContent content;

        /// <summary>
        /// Stays null until Init has run.
        /// </summary>
        public override UIElement Content => content;


        public override ImageSource Icon
        {
            get
            {
                return null;
            }
        }


        public override string Name => "Courseware";

        public override double Index => 2;

        public override string DisplayName
        {
            get
            {
                return SR.GetString("资源库");
            }
        }

        private bool isInit;


        private bool isSelect;

        public override bool IsSelect
        {
            get
            {
                return isSelect;
            }
            set
            {
                isSelect = value;
                // The change is raised for FontIcon rather than IsSelect, so bindings to the icon
                // refresh whenever the selection changes.
                base.SetPropretyChanged(this, "FontIcon");
            }
        }

        public CoursewareModules()
        {
            FontIconValue = "icon_nav_jpzy";
        }

        public double FontSize { get => 21; }

        public override bool Init()
        {
            // Repeated calls return true without registering the handlers a second time.
            if (isInit)
            {
                return true;
            }
            isInit = true;
            InitLoadMedia();
            InitEvent();
            // The view is created after the handlers are registered, so SetUserHandler can run
            // while content is still null, and it checks for that.
            content = new FileListContent();
            return true;
        }
        private void InitLoadMedia()
        {
            // The path comes from the process's current directory, so it depends on the directory
            // the application was started from.
            Library.FFmpegDirectory = System.IO.Directory.GetCurrentDirectory() + @"\libs\common\";
            Library.FFmpegLoadModeFlags = FFmpegLoadMode.FullFeatures;
            // Multi-threaded video stays off until the libraries have loaded. If loading fails,
            // the error is only logged and the flag stays false.
            Library.EnableWpfMultiThreadedVideo = false;
            Task.Run(async () =>
            {
                try
                {
                    await Library.LoadFFmpegAsync();
                    Library.EnableWpfMultiThreadedVideo = true;
                }
                catch (Exception e)
                {
                    log.Error("Unable to Load FFmpeg Libraries from path:\r\n" +
                        "    " + Unosquare.FFME.Library.FFmpegDirectory + "\r\n" +
                        "Make sure the above folder contains FFmpeg shared binaries (dll files) for the applicantion's architecture (" +
                        (Environment.Is64BitProcess ? "64-bit" : "32-bit") + ")" +
                        "\r\nTIP: You can download builds from https://ffmpeg.org/download.html" +
                        "\r\n" + e.GetType().Name + ": " + e.Message + "" +
                        "\r\n\r\nApplication will exit.");
                }
            });
        }
        public override string SetInfo(int type, string info)
        {
            // The type argument is ignored: info is treated as the token, and the method always
            // returns null.
            CoursewareGlobal.Instance.Token = info;
            CoursewareWebInterfaces.Main.SetToken(info);
            return null;
        }

        public override void UnInit()
        {
            if (!isInit)
            {
                return;
            }
            // Clearing the flag lets a later Init run its full sequence again, which creates a new
            // FileListContent.
            isInit = false;
            UnInitEvent();
        }

        private void InitEvent()
        {
            EventBus.GetInstance().Register((long)EventId.ModuleInfo, SetTokenHandler);
            EventBus.GetInstance().Register((long)EventId.UserModel, SetUserHandler);
        }

        private void UnInitEvent()
        {
            EventBus.GetInstance().UnRegister((long)EventId.ModuleInfo, SetTokenHandler);
            EventBus.GetInstance().UnRegister((long)EventId.UserModel, SetUserHandler);
        }

        private void SetTokenHandler(object sender, IEventData eventData)
        {
            ModuleEventData modelEvent = eventData as ModuleEventData;
            if (modelEvent != null)
            {
                var jObject = JsonConvert.DeserializeObject<Dictionary<string, object>>(modelEvent.EventParams);
                object token;

                // Nothing changes unless the JSON contains a Token key, and service and port are
                // read only inside this branch.
                if (jObject.TryGetValue("Token", out token))
                {
                    var service = jObject.GetValue("service", null)?.ToString() ?? "";
                    if (!string.IsNullOrWhiteSpace(service))
                    {
                        Constants.BaseService = service;
                        CoursewareWebInterfaces.Main.SetSevice(Constants.BaseUrl);
                    }
                    // The leading "0" lets an empty value parse as 0. For example, "5672" becomes
                    // "05672" and parses to 5672, while non-numeric text makes int.Parse throw.
                    Constants.MqHostPort = int.Parse("0" + jObject.GetValue("port", 0)?.ToString());

                    var tokenStr = token?.ToString() ?? "";
                    // SetToken is called only for a non-empty token that differs from the stored
                    // one, so repeated events carrying the same token do nothing here.
                    if (!string.IsNullOrEmpty(tokenStr) && tokenStr != CoursewareGlobal.Instance.Token)
                    {
                        CoursewareGlobal.Instance.Token = tokenStr;
                        CoursewareWebInterfaces.Main.SetToken(tokenStr);
                    }
                }
            }
        }

        private void SetUserHandler(object sender, IEventData eventData)
        {
            ModuleEventData modelEvent = eventData as ModuleEventData;
            if (modelEvent != null)
            {
                string userstr = modelEvent.EventParams;
                if (string.IsNullOrWhiteSpace(userstr)) return;
                // The whole JSON, values as well as keys, is lower-cased before deserialising;
                // Json.NET matches property names without regard to case by default.
                userstr = userstr.ToLower();
                CoursewareGlobal.CoursewareUserModel = JsonConvert.DeserializeObject<UserModel>(userstr);
                // An empty user disposes the view. Any other user reloads the view's data for the
                // account just switched to, and nothing happens while content is still null.
                if (content != null && CoursewareGlobal.CoursewareUserModel.IsEmpty())
                {
                    content.Dispose();
                }
                else
                {
                    content?.InitCoursewareData();//切换用户
                }
            }
        }
    }
}
