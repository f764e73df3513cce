/*
 * Hosts the Mate content module. Init builds the file list view and subscribes to bus messages for
 * token and user. Whiteboard syncing starts or stops as MateGlobal's current file appears or goes
 * away. The token handler reads service, port and token from a JSON dictionary into Constants and
 * MateGlobal. The user handler sets up the file and cloud helpers for the user's Id and resets the
 * view for an empty user. UnInit undoes the subscriptions, stops sync and releases the pipe, MQTT,
 * event bus, web and file helper singletons.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.Mate.Dictionaries;
using Com.Zenvelin.Mate.Msgs;
using Com.Zenvelin.Mate.UIControls;
using Com.Zenvelin.Mate.Utils;
using Com.Zenvelin.Mate.WebInteraction;
using Com.Zenvelin.Mate.Windows;
using Com.Zenvelin.MateFiles;
using Com.Zenvelin.MateFiles.FileHelpers;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.Utils;
using EventCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Com.Zenvelin.Mate
{
    [Guid("f7ccf7e0-3ce5-48e4-b7fa-b90fae0022af")]
    [Module]
    public class MateModule : ContentModule
    {
        private FileListControl content;

        /// <summary>
        /// Started and stopped only from CurrentFileChanged, and stopped again in UnInit.
        /// </summary>
        private readonly WhiteBoardSync sync = new WhiteBoardSync();

        public override UIElement Content
        {
            get { return content; }
        }

        public override string Name { get { return "Mate"; } }
        public override string DisplayName { get { return SR.GetString("MateDisplayName"); } }
        public override double Index { get { return 3; } }

        private readonly BitmapImage icon;
        public override ImageSource Icon
        {
            get { return icon; }
        }

        private bool isSelect;
        public override bool IsSelect
        {
            get { return isSelect; }
            set
            {
                isSelect = value;
                // The notification is raised under the name "FontIcon", not "IsSelect", so
                // bindings on FontIcon re-read when selection changes.
                base.SetPropretyChanged(this, "FontIcon");
            }
        }

        public double FontSize { get { return 22.59; } }

        public MateModule()
        {
            try
            {
                var v = string.Format("pack://application:,,,/Com.Zenvelin.Mate;component/Image/icon.ico");
                icon = new BitmapImage(new Uri(v));

                FontIconValue = "icon_nav_whiteboard";
            }
            catch (Exception e)
            {
                // If loading the icon throws, the icon stays null and FontIconValue may not be
                // set; the module still constructs.
                log.Error("", e);
            }
        }

        public override bool Init()
        {
            InitEvent();
            MateGlobal.Instance.PropertyChanged += CurrentFileChanged;

            // The content control exists only between Init and UnInit; both bus handlers and
            // GetMateWindow read it.
            content = new FileListControl();
            content.EditControlValue = new EditControl() ;
            return true;
        }

        public override string SetInfo(int type, string info)
        {
            MateGlobal.Instance.Token = info;
            return null;
        }

        public override void UnInit()
        {
            UnInitEvent();
            MateGlobal.Instance.PropertyChanged -= CurrentFileChanged;
            sync.Stop();
            content = null;

            PipeInterfaces.UnInstances();
            MqttInterfaces.UnInstances();
            EventBus.UnInstances();
            WebInterfaces.Main.Dispose();
            FileHelper.UnInstances();

            log.Info("UnInit");
        }

        public ShowWindows GetMateWindow()
        {
            // Unlike ShowMateWindow this does not check content, so it needs Init to have run and
            // UnInit not yet.
            return content.ShowWindow;
        }

        public void ShowMateWindow()
        {
            if (content != null)
            {
                content.ShowEmptyWhiteBoard();
            }
        }

        private void InitEvent()
        {
            EventBus.GetInstance().Register((long)ModuleEvents.METHOD_CAST_SETTOKEN, SetTokenHandler);
            EventBus.GetInstance().Register((long)ModuleEvents.METHOD_CAST_SETUSERINFO, SetUserHandler);
        }

        private void UnInitEvent()
        {
            EventBus.GetInstance().UnRegister((long)ModuleEvents.METHOD_CAST_SETTOKEN, SetTokenHandler);
            EventBus.GetInstance().UnRegister((long)ModuleEvents.METHOD_CAST_SETUSERINFO, SetUserHandler);
        }

        /// <summary>
        /// The board's changes are sent while the user's file is there.
        /// </summary>
        private void CurrentFileChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only CurrentFile changes matter: a non-null file starts sync, null stops it, so
            // clearing the file elsewhere also stops sync.
            if (e.PropertyName == "CurrentFile")
            {
                if (MateGlobal.Instance.CurrentFile != null)
                {
                    sync.Start();
                }
                else
                {
                    sync.Stop();
                }
            }
        }

        private void SetTokenHandler(object sender, IEventData eventData)
        {
            ModuleEventData arg = eventData as ModuleEventData;
            if (arg != null)
            {
                // If the parsed parameters have no "Token" key, nothing else is applied, not even
                // service or port.
                var dictParams = JsonConvert.DeserializeObject<Dictionary<string, object>>(arg.EventParams);
                object objToken;
                if (dictParams.TryGetValue("Token", out objToken))
                {
                    string service = dictParams.GetValue("service", null)?.ToString() ?? "";
                    // A blank service leaves BaseService as it was; otherwise the web interface is
                    // re-pointed at Constants.BaseUrl right after.
                    if (!string.IsNullOrWhiteSpace(service))
                    {
                        Constants.BaseService = service;
                        WebInterfaces.Main.SetSevice(Constants.BaseUrl);
                    }
                    // Prefixing "0" lets a null port parse: null gives "0", which is 0, and 1883
                    // gives "01883", which is 1883; text that is not digits, such as "-5", throws
                    // FormatException.
                    Constants.MqHostPort = int.Parse("0" + dictParams.GetValue("port", 0)?.ToString());

                    string strToken = (objToken == null ? "" : objToken.ToString());
                    if (!string.IsNullOrEmpty(strToken))
                    {
                        // The web interface gets the token only when it differs, but MQTT
                        // instances are requested on every non-empty token.
                        if (strToken != MateGlobal.Instance.Token)
                        {
                            MateGlobal.Instance.Token = strToken;
                            WebInterfaces.Main.SetToken(strToken);
                        }
                        MqttInterfaces.Instances();

                        if (MateGlobal.Instance.CurrentFile == null)
                        {
                            // With no file open, loading the file pages is handed to
                            // BasicUtil.SetThreads.
                            BasicUtil.SetThreads(content.GetFilePages);
                        }
                    }
                    else
                    {
                        // An empty token clears the stored token without touching the web or MQTT
                        // interfaces.
                        MateGlobal.Instance.Token = strToken;
                    }
                }
            }
        }

        private void SetUserHandler(object sender, IEventData eventData)
        {
            ModuleEventData arg = eventData as ModuleEventData;

            if (arg != null)
            {
                if (string.IsNullOrWhiteSpace(arg.EventParams))
                {
                    return;
                }
                var user = JsonConvert.DeserializeObject<DataModel.UserModel>(arg.EventParams);

                // FileHelper.Init ignores repeat calls until its UnInit, so a later user keeps the
                // first user's folders.
                FileHelper.Instances().Init(user.Id);
                CloudHelper.Instances().Init(user.Id);

                log.Debug("SetUserHandler" + user.Id);

                MateGlobal.Instance.UserInfo = user;
                GlobalConfig.SetParams("UserInfo", user);

                // An empty user clears the current file, which through CurrentFileChanged also
                // stops sync, and resets the shown window.
                if (user.IsEmpty())
                {
                    MateGlobal.Instance.CurrentFile = null;
                    if (content != null)
                    {
                        content.ResetShowWindow();
                    }
                }
                if (content != null)
                {
                    content.StartTimerByTokenChanged();
                }

                if (!MateGlobal.Instance.IsUpdateWhiteBoard)
                {
                    // A separate FileListControl is built just to fetch pages, so this works even
                    // when content is null.
                    FileListControl list = new FileListControl();
                    BasicUtil.SetThreads(list.GetFilePages);
                }
            }
        }
    }
}
