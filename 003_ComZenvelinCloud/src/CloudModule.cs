using Com.Zenvelin.Cloud.Dictionaries;
using Com.Zenvelin.Cloud.UIControl;
using Com.Zenvelin.Cloud.WebInteraction;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.Plugin;
using EventCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

namespace Com.Zenvelin.Cloud
{
    /// <summary>
    /// "我的资源", the user's cloud drive: the page the main program builds in (ToolModules).
    /// It takes the token and the signed-in user from the main program and hands them to the
    /// page: a new token starts it, a sign-out clears it.
    /// </summary>
    [Guid("a2872575-fd52-485d-83a2-e1118bef7ef6")]
    public class CloudModule : ContentModule
    {
        private MyFileListControl content;
        private bool isInit;
        private bool isSelect;

        public CloudModule()
        {
            FontIconValue = "icon_nav_wdzy";
        }

        public override UIElement Content
        {
            get { return content; }
        }

        public override string Name
        {
            get { return "Cloud"; }
        }

        public override string DisplayName
        {
            get { return SR.GetString("我的资源"); }
        }

        public override double Index
        {
            get { return 1; }
        }

        public override ImageSource Icon
        {
            get { return null; }
        }

        public override bool IsSelect
        {
            get { return isSelect; }
            set
            {
                isSelect = value;
                SetPropretyChanged(this, "FontIcon");
            }
        }

        /// <summary>
        /// Whether a whiteboard (on a presentation, isPPT) has the resource window open: pictures
        /// clicked then go onto the board instead of opening.
        /// </summary>
        public static void SetGlobalIsBoardOpen(bool open, bool isPPT)
        {
            CloudGlobal.Instance.IsBoardOpen = open;
            CloudGlobal.Instance.IsPPT = isPPT;
        }

        public override bool Init()
        {
            if (isInit)
            {
                return true;
            }
            isInit = true;
            try
            {
                // the local records are opened before the add-in's requests may wait for them
                CloudGlobal.Bll.FindModel(0);
            }
            catch (Exception ex)
            {
                log.Error("Cloud database", ex);
            }
            CloudGlobal.IsInitSqlEnd = true;
            content = new MyFileListControl();
            EventBus.GetInstance().Register((long)EventId.ModuleInfo, SetTokenHandler);
            EventBus.GetInstance().Register((long)EventId.UserModel, SetUserHandler);
            return true;
        }

        /// <summary>
        /// Takes info as the token.
        /// </summary>
        public override string SetInfo(int type, string info)
        {
            SetToken(info);
            return null;
        }

        public override void UnInit()
        {
            if (!isInit)
            {
                return;
            }
            isInit = false;
            EventBus.GetInstance().UnRegister((long)EventId.ModuleInfo, SetTokenHandler);
            EventBus.GetInstance().UnRegister((long)EventId.UserModel, SetUserHandler);
            content.UnInit();
        }

        /// <summary>
        /// {Token, service, port}: the service address moves the web client, the token
        /// authorises it.
        /// </summary>
        private void SetTokenHandler(object sender, IEventData eventData)
        {
            ModuleEventData data = eventData as ModuleEventData;
            Dictionary<string, object> info = data == null ? null : JsonConvert.DeserializeObject<Dictionary<string, object>>(data.EventParams);
            if (info == null)
            {
                return;
            }
            string service = info.GetValue("service", null)?.ToString();
            if (!string.IsNullOrWhiteSpace(service))
            {
                Constants.BaseService = service;
                CloudDiskWebInterfaces.Main.SetSevice(Constants.BaseUrl);
            }
            SetToken(info.GetValue("Token", null)?.ToString() ?? "");
        }

        private void SetToken(string token)
        {
            CloudGlobal.Instance.Token = token;
            CloudDiskWebInterfaces.Main.SetToken(token);
            // a page not yet loaded starts on its Loaded: Init before it would only mark the
            // cloud loaded (DataLayer.CloudIsLoaded) with nothing registered
            if (!string.IsNullOrEmpty(token) && content != null && content.IsLoaded)
            {
                content.Init();
                content.StartTimerByTokenChanged();
            }
        }

        /// <summary>
        /// The signed-in user as JSON, empty after sign-out. Another user (or none) clears the
        /// page; a user shows their files.
        /// </summary>
        private void SetUserHandler(object sender, IEventData eventData)
        {
            ModuleEventData data = eventData as ModuleEventData;
            if (data == null || content == null)
            {
                return;
            }
            UserModel user = (string.IsNullOrWhiteSpace(data.EventParams) ? null : JsonConvert.DeserializeObject<UserModel>(data.EventParams)) ?? UserModel.Empty;
            if (!CloudGlobal.CloudUserModel.IsEmpty() && CloudGlobal.CloudUserModel.Id != user.Id)
            {
                // no list of the old user is asked for while the page is cleared
                CloudGlobal.CloudUserModel = UserModel.Empty;
                content.LoginOut();
            }
            CloudGlobal.CloudUserModel = user;
            if (!user.IsEmpty())
            {
                if (content.IsLoaded)
                {
                    content.Init();
                }
                content.fileListContent.ReflesUI();
            }
        }
    }
}
