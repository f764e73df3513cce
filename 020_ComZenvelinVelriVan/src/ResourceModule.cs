/*
 * A content module that shows a file list for one folder. The constructor stores the display name,
 * icon key, root folder and native flag. Init builds the NativeFileListControl once and Content
 * returns it, so Content is null until Init has run. Selecting the module raises a change notice
 * for FontIcon, which gets its text from FontIconValue through SR.GetString.
 */
using Com.Zenvelin.Cloud.UIControl;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.MyMessage;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.VelriVan.Windows;
using EventCore;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using Constant = Com.Zenvelin.Constant;
using LogUtil = Com.Zenvelin.Utils.LogUtil;

namespace Com.Zenvelin.VelriVan
{
    public class ResourceModule : ContentModule
    {
        private string displayName = string.Empty;
        private string bootPath = string.Empty;
        private bool isNativeDrive = true;

        /// <summary>
        /// The constructor only assigns fields; any exception is logged through the base class's
        /// log.
        /// </summary>
        public ResourceModule(string name, string icon, string folderPath, bool isNative = true) {
            try
            {
                this.displayName = name;
                this.FontIconValue = icon;
                this.bootPath = folderPath;
                isNativeDrive = isNative;
            }
            catch (Exception e)
            {
                log.Error("", e);
            }
        }

        private UIElement content;

        bool isSelect = false;

        //是否初始化的info
        bool isInit = false;

        public override UIElement Content { get { return content; } }

        /// <summary>
        /// Name and Icon return null, so DisplayName and FontIcon are what identify this module.
        /// </summary>
        public override string Name { get { return null; } }

        public override string DisplayName { get { return displayName; } }

        public override double Index { get { return 1; } }

        public override ImageSource Icon { get { return null; } }

        public override bool IsSelect
        {
            get { return isSelect; }
            set
            {
                isSelect = value;
                // The notice is raised for FontIcon rather than IsSelect, so bindings re-read the
                // icon text whenever the selection changes.
                SetPropretyChanged(this, "FontIcon");
            }
        }

        public override string FontIcon { get { return SR.GetString(FontIconValue); } }

        public double FontSize { get { return 20; } }

        void InitEvent() {

        }

        void UnInitEvent() {

        }

        public override bool Init()
        {
            // The isInit guard means repeated calls reuse the same control and its state; the
            // method returns true in every case.
            if (!isInit)
            {
                content = new NativeFileListControl(displayName, bootPath, isNativeDrive);
                isInit = true;
            }
            return true;
        }

        /// <summary>
        /// The type and info inputs are ignored and null is returned.
        /// </summary>
        public override string SetInfo(int type, string info)
        {
            return null;
        }

        public override void UnInit()
        {
            // isInit and content are not reset here, so a later Init keeps the existing control.
            UnInitEvent();
        }
    }
}
