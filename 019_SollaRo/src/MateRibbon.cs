/*
 * Ribbon button handlers for the PowerPoint add-in, each passing work to the OfficeApplication
 * singleton. Login, logout and save send typed messages to the companion add-in. The four
 * subject-tool buttons clear the ShapeTools editing flag and open a class tool window chosen by
 * type. Load fixes captions and tooltips and starts DataLayer; Close stops it.
 */
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Tools.Ribbon;
using Office = Microsoft.Office.Core;
using System;
using SollaRo.Models;
using System.Windows;
using SollaRo.Applications;
using Com.Zenvelin.DataModel.PPTMateAddinMsgModels;
using SollaRo.Utils;
using Com.Zenvelin.Login;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Dot;
using Com.Zenvelin.Utils;
using Newtonsoft.Json;

namespace SollaRo
{
    public partial class MateRibbon
    {
        /// <summary>
        /// The factory constructor sets this after the field initializer runs, so every constructor
        /// path that reaches that body leaves a non-null logger for the handlers.
        /// </summary>
        private log4net.ILog log = null;

        /// <summary>
        /// Chains to the factory constructor first, so the logger exists before InitializeComponent
        /// creates the controls and attaches the click, Load and Close handlers. An instance built
        /// without this call has no handlers at all.
        /// </summary>
        public MateRibbon(): this(Globals.Factory.GetRibbonFactory())
        {
            this.InitializeComponent();
        }

        private void Login_Click(object sender, RibbonControlEventArgs e)
        {
            // Sends an empty presentation key and an empty payload, because only the message type
            // carries meaning for a login-status request.
            OfficeApplication.GetInstance().SendPPTMsgToMateAddin(string.Empty, PPTToMateAddinMsgTypes.PPT_REQUEST_LOGIN_STATUS,string.Empty);
        }

        private void LogOutBtn_Click(object sender, RibbonControlEventArgs e)
        {
            // Has the same shape as the login request: only the message type differs.
            OfficeApplication.GetInstance().SendPPTMsgToMateAddin(string.Empty, PPTToMateAddinMsgTypes.PPT_REQUEST_Logout_STATUS,string.Empty);
        }

        private void BtnChn_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                // Clears the shared editing flag before the tool window opens; the other three
                // tool buttons do the same.
                ShapeTools.Editing = false;
                ShowClassToolWindowModel showClassToolWindowModel = new ShowClassToolWindowModel();
                showClassToolWindowModel.ShowClassToolType = ShowClassToolTypes.SHOW_CLASS_TOOL_CHINESE_TABLE;
                OfficeApplication.GetInstance().ShowClassToolWindow(showClassToolWindowModel, null);
            }
            catch (Exception exception)
            {
                // Only the base exception is logged, and the error is swallowed so it does not
                // leave the ribbon event.
                log.Error("MateRibbon btnChn_Click Error: "+exception.GetBaseException()?.ToString());
            }
        }

        private void MateRibbon_Load(object sender, RibbonUIEventArgs e)
        {
            log.Info("--------------------------MateRibbon_Load--------------------------");
            // Replaces the designer tooltips, which hold literal backslash-r-backslash-n text,
            // with real CRLF breaks that split each tip into short lines.
            btnPhoto.SuperTip = "将手机相册中用于\r\n课堂展示的图片插\r\n入课件";
            btnTakePicture.SuperTip = "调用手机相机，将\r\n课本内容拍照插入\r\n课件";
            BtnScan.SuperTip = "调用手机相机，将\r\n课本上的图片扫描\r\n进课件";
            btnLiteracy.SuperTip = "调用手机相机，将\r\n课文内容识别为文\r\n字插入课件";
            btnSave.Label = "保存到\r\n我的资源";
            btnInsertResouce.Label = "插入资源\r\n";
            menuClassActions.Label = "课堂活动\r\n";
            MenuMyPhone.Label = "我的手机\r\n";
            // Overrides the fixed version text from the designer with Constants.ProductVersion.
            BtnVersion.Label = "软件版本V" + Constants.ProductVersion;
            // Paired with UnInit in MateRibbon_Close, so each ribbon load and close brackets one
            // DataLayer lifetime.
            DataLayer.Instance.Init();
        }

        private void MateRibbon_Close(object sender, EventArgs e)
        {
            log.Info("--------------------------MateRibbon_Close--------------------------");
            DataLayer.Instance.UnInit();
        }

        private void btnGeometry_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                ShapeTools.Editing = false;
                ShowClassToolWindowModel showClassToolWindowModel = new ShowClassToolWindowModel();
                showClassToolWindowModel.ShowClassToolType = ShowClassToolTypes.SHOW_CLASS_TOOL_GEOMETRY;
                OfficeApplication.GetInstance().ShowClassToolWindow(showClassToolWindowModel, null);
            }
            catch (Exception exception)
            {
                log.Error("MateRibbon btnGeometry_Click Error: " + exception.GetBaseException()?.ToString());
            }
        }

        private void btnWords_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                ShapeTools.Editing = false;
                ShowClassToolWindowModel showClassToolWindowModel = new ShowClassToolWindowModel();
                showClassToolWindowModel.ShowClassToolType = ShowClassToolTypes.SHOW_CLASS_TOOL_ENGLISH_DICTIONARY;
                OfficeApplication.GetInstance().ShowClassToolWindow(showClassToolWindowModel, null);
            }
            catch (Exception exception)
            {
                log.Error("MateRibbon btnWords_Click Error: " + exception.GetBaseException()?.ToString());
            }
        }

        private void btn4Line_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                ShapeTools.Editing = false;
                ShowClassToolWindowModel showClassToolWindowModel = new ShowClassToolWindowModel();
                showClassToolWindowModel.ShowClassToolType = ShowClassToolTypes.SHOW_CLASS_TOOL_FOUR_LINES;
                OfficeApplication.GetInstance().ShowClassToolWindow(showClassToolWindowModel, null);
            }
            catch (Exception exception)
            {
                log.Error("MateRibbon btn4Line_Click Error: " + exception.GetBaseException()?.ToString());
            }
        }

        private void BtnHelp_Click(object sender, RibbonControlEventArgs e)
        {
            // Opens the help page and brings its window to the front; no error handling wraps this
            // call.
            NetWorkUtil.OpenUrlAndSetForeground(Constants.HelpUrl);
        }

        private void btnSave_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
            // If reading the active presentation or its variable info fails, control goes to the
            // catch, so no save message is sent.
            string strPpt = Globals.ThisAddIn.Application.ActivePresentation.FullName;

            PPTVariableInfo info = OfficeApplication.GetInstance().GetPPTVarInfo(Globals.ThisAddIn.Application.ActivePresentation);
            // Keys the message by the presentation's MD5 from its variable info and sends the
            // presentation's full path as the payload.
            OfficeApplication.GetInstance().SendPPTMsgToMateAddin(info.PresentationMD5, PPTToMateAddinMsgTypes.PPT_REQUEST_CURRENT_OPEN_SAVE_FILE_PATH, strPpt);
            }
            catch (Exception ex)
            {
                log.Error("btnSave_Click Error: " + ex.GetBaseException()?.ToString());
            }
        }
    }
}
