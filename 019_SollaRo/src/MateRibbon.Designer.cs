namespace SollaRo
{
    partial class MateRibbon : Microsoft.Office.Tools.Ribbon.RibbonBase
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public MateRibbon(Microsoft.Office.Tools.Ribbon.RibbonFactory factory)
            : base(factory)
        {
            log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType); // 取得当前类的Class对象                        
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MateRibbon));
            this.RgMateTab = this.Factory.CreateRibbonTab();
            this.LoginGroup = this.Factory.CreateRibbonGroup();
            this.login = this.Factory.CreateRibbonButton();
            this.userMenu = this.Factory.CreateRibbonMenu();
            this.BtnVersion = this.Factory.CreateRibbonButton();
            this.BtnAdvise = this.Factory.CreateRibbonButton();
            this.BtnHelp = this.Factory.CreateRibbonButton();
            this.BtnAbout = this.Factory.CreateRibbonButton();
            this.logOutBtn = this.Factory.CreateRibbonButton();
            this.gpResource = this.Factory.CreateRibbonGroup();
            this.btnSave = this.Factory.CreateRibbonButton();
            this.btnInsertResouce = this.Factory.CreateRibbonButton();
            this.group1 = this.Factory.CreateRibbonGroup();
            this.menuClassActions = this.Factory.CreateRibbonMenu();
            this.group3 = this.Factory.CreateRibbonGroup();
            this.BtnScan = this.Factory.CreateRibbonButton();
            this.MenuMyPhone = this.Factory.CreateRibbonMenu();
            this.btnTakePicture = this.Factory.CreateRibbonButton();
            this.btnLiteracy = this.Factory.CreateRibbonButton();
            this.btnPhoto = this.Factory.CreateRibbonButton();
            this.group2 = this.Factory.CreateRibbonGroup();
            this.btnChn = this.Factory.CreateRibbonButton();
            this.btnGeometry = this.Factory.CreateRibbonButton();
            this.btnWords = this.Factory.CreateRibbonButton();
            this.btn4Line = this.Factory.CreateRibbonButton();
            this.RgMateTab.SuspendLayout();
            this.LoginGroup.SuspendLayout();
            this.gpResource.SuspendLayout();
            this.group1.SuspendLayout();
            this.group3.SuspendLayout();
            this.group2.SuspendLayout();
            this.SuspendLayout();
            // 
            // RgMateTab
            // 
            this.RgMateTab.Groups.Add(this.LoginGroup);
            this.RgMateTab.Groups.Add(this.gpResource);
            this.RgMateTab.Groups.Add(this.group1);
            this.RgMateTab.Groups.Add(this.group3);
            this.RgMateTab.Groups.Add(this.group2);
            this.RgMateTab.Label = "课堂小助";
            this.RgMateTab.Name = "RgMateTab";
            // 
            // LoginGroup
            // 
            this.LoginGroup.Items.Add(this.login);
            this.LoginGroup.Items.Add(this.userMenu);
            this.LoginGroup.Name = "LoginGroup";
            // 
            // login
            // 
            this.login.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.login.Image = global::SollaRo.Properties.Resources.icon_login;
            this.login.Label = "未登录\r\n";
            this.login.Name = "login";
            this.login.ShowImage = true;
            this.login.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.Login_Click);
            // 
            // userMenu
            // 
            this.userMenu.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.userMenu.Items.Add(this.BtnVersion);
            this.userMenu.Items.Add(this.BtnAdvise);
            this.userMenu.Items.Add(this.BtnHelp);
            this.userMenu.Items.Add(this.BtnAbout);
            this.userMenu.Items.Add(this.logOutBtn);
            this.userMenu.Label = "userName";
            this.userMenu.Name = "userMenu";
            this.userMenu.ShowImage = true;
            this.userMenu.Visible = false;
            // 
            // BtnVersion
            // 
            this.BtnVersion.Label = "软件版本V1.0.1";
            this.BtnVersion.Name = "BtnVersion";
            this.BtnVersion.ShowImage = true;
            // 
            // BtnAdvise
            // 
            this.BtnAdvise.Label = "意见反馈";
            this.BtnAdvise.Name = "BtnAdvise";
            this.BtnAdvise.ShowImage = true;
            this.BtnAdvise.Visible = false;
            // 
            // BtnHelp
            // 
            this.BtnHelp.Label = "帮助";
            this.BtnHelp.Name = "BtnHelp";
            this.BtnHelp.ShowImage = true;
            this.BtnHelp.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.BtnHelp_Click);
            // 
            // BtnAbout
            // 
            this.BtnAbout.Label = "关于";
            this.BtnAbout.Name = "BtnAbout";
            this.BtnAbout.ShowImage = true;
            this.BtnAbout.Visible = false;
            // 
            // logOutBtn
            // 
            this.logOutBtn.Label = "退出登录";
            this.logOutBtn.Name = "logOutBtn";
            this.logOutBtn.ShowImage = true;
            this.logOutBtn.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.LogOutBtn_Click);
            // 
            // gpResource
            // 
            this.gpResource.Items.Add(this.btnSave);
            this.gpResource.Items.Add(this.btnInsertResouce);
            this.gpResource.Label = "资源";
            this.gpResource.Name = "gpResource";
            // 
            // btnSave
            // 
            this.btnSave.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnSave.Image = global::SollaRo.Properties.Resources.icon_ppt_rj_save;
            this.btnSave.Label = "保存到我的资源";
            this.btnSave.Name = "btnSave";
            this.btnSave.ShowImage = true;
            this.btnSave.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnSave_Click);
            // 
            // btnInsertResouce
            // 
            this.btnInsertResouce.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnInsertResouce.Image = ((System.Drawing.Image)(resources.GetObject("btnInsertResouce.Image")));
            this.btnInsertResouce.Label = "插入资源";
            this.btnInsertResouce.Name = "btnInsertResouce";
            this.btnInsertResouce.ShowImage = true;
            this.btnInsertResouce.Visible = false;
            // 
            // group1
            // 
            this.group1.Items.Add(this.menuClassActions);
            this.group1.Label = "工具";
            this.group1.Name = "group1";
            this.group1.Visible = false;
            // 
            // menuClassActions
            // 
            this.menuClassActions.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.menuClassActions.Image = ((System.Drawing.Image)(resources.GetObject("menuClassActions.Image")));
            this.menuClassActions.Label = "课堂活动";
            this.menuClassActions.Name = "menuClassActions";
            this.menuClassActions.ShowImage = true;
            this.menuClassActions.Visible = false;
            // 
            // group3
            // 
            this.group3.Items.Add(this.BtnScan);
            this.group3.Items.Add(this.MenuMyPhone);
            this.group3.Label = "手机";
            this.group3.Name = "group3";
            this.group3.Visible = false;
            // 
            // BtnScan
            // 
            this.BtnScan.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.BtnScan.Image = ((System.Drawing.Image)(resources.GetObject("BtnScan.Image")));
            this.BtnScan.Label = "扫图  \r \n";
            this.BtnScan.Name = "BtnScan";
            this.BtnScan.ShowImage = true;
            this.BtnScan.SuperTip = "调用手机相机，将\\r\\n课本上的图片扫描进课件";
            // 
            // MenuMyPhone
            // 
            this.MenuMyPhone.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.MenuMyPhone.Image = global::SollaRo.Properties.Resources.icon_ppt_rj_phone;
            this.MenuMyPhone.Items.Add(this.btnTakePicture);
            this.MenuMyPhone.Items.Add(this.btnLiteracy);
            this.MenuMyPhone.Items.Add(this.btnPhoto);
            this.MenuMyPhone.Label = "我的手机";
            this.MenuMyPhone.Name = "MenuMyPhone";
            this.MenuMyPhone.ShowImage = true;
            this.MenuMyPhone.Visible = false;
            // 
            // btnTakePicture
            // 
            this.btnTakePicture.Image = global::SollaRo.Properties.Resources.icon_camera;
            this.btnTakePicture.Label = "拍照  \r \n";
            this.btnTakePicture.Name = "btnTakePicture";
            this.btnTakePicture.ShowImage = true;
            this.btnTakePicture.SuperTip = "调用手机相机，将\\r\\n课本内容拍照插入课件";
            // 
            // btnLiteracy
            // 
            this.btnLiteracy.Image = global::SollaRo.Properties.Resources.icon_ocr;
            this.btnLiteracy.Label = "识字  \r \n";
            this.btnLiteracy.Name = "btnLiteracy";
            this.btnLiteracy.ShowImage = true;
            this.btnLiteracy.SuperTip = "调用手机相机，将课文内容识别为文字插入课件";
            // 
            // btnPhoto
            // 
            this.btnPhoto.Image = global::SollaRo.Properties.Resources.icon_img;
            this.btnPhoto.Label = "相册\r\n";
            this.btnPhoto.Name = "btnPhoto";
            this.btnPhoto.ShowImage = true;
            this.btnPhoto.SuperTip = "将手机相册中用于课堂展示的图片插入课件";
            // 
            // group2
            // 
            this.group2.Items.Add(this.btnChn);
            this.group2.Items.Add(this.btnGeometry);
            this.group2.Items.Add(this.btnWords);
            this.group2.Items.Add(this.btn4Line);
            this.group2.Label = "学科工具";
            this.group2.Name = "group2";
            // 
            // btnChn
            // 
            this.btnChn.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnChn.Image = global::SollaRo.Properties.Resources.icon_xkgj_hz;
            this.btnChn.Label = "汉字\r\n";
            this.btnChn.Name = "btnChn";
            this.btnChn.ShowImage = true;
            this.btnChn.SuperTip = "汉字";
            this.btnChn.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.BtnChn_Click);
            // 
            // btnGeometry
            // 
            this.btnGeometry.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnGeometry.Image = global::SollaRo.Properties.Resources.icon_xkgj_ltjh;
            this.btnGeometry.Label = "立体几何\r\n";
            this.btnGeometry.Name = "btnGeometry";
            this.btnGeometry.ShowImage = true;
            this.btnGeometry.SuperTip = "立体几何";
            this.btnGeometry.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnGeometry_Click);
            // 
            // btnWords
            // 
            this.btnWords.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnWords.Image = global::SollaRo.Properties.Resources.icon_xkgj_yycd;
            this.btnWords.Label = "英语词典\r\n";
            this.btnWords.Name = "btnWords";
            this.btnWords.ShowImage = true;
            this.btnWords.SuperTip = "英语词典";
            this.btnWords.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnWords_Click);
            // 
            // btn4Line
            // 
            this.btn4Line.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btn4Line.Image = global::SollaRo.Properties.Resources.icon_xkgj_sxsg;
            this.btn4Line.Label = "四线三格\r\n";
            this.btn4Line.Name = "btn4Line";
            this.btn4Line.ShowImage = true;
            this.btn4Line.SuperTip = "四线三格";
            this.btn4Line.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btn4Line_Click);
            // 
            // MateRibbon
            // 
            this.Name = "MateRibbon";
            this.RibbonType = "Microsoft.PowerPoint.Presentation";
            this.Tabs.Add(this.RgMateTab);
            this.Close += new System.EventHandler(this.MateRibbon_Close);
            this.Load += new Microsoft.Office.Tools.Ribbon.RibbonUIEventHandler(this.MateRibbon_Load);
            this.RgMateTab.ResumeLayout(false);
            this.RgMateTab.PerformLayout();
            this.LoginGroup.ResumeLayout(false);
            this.LoginGroup.PerformLayout();
            this.gpResource.ResumeLayout(false);
            this.gpResource.PerformLayout();
            this.group1.ResumeLayout(false);
            this.group1.PerformLayout();
            this.group3.ResumeLayout(false);
            this.group3.PerformLayout();
            this.group2.ResumeLayout(false);
            this.group2.PerformLayout();
            this.ResumeLayout(false);

        }
        public Microsoft.Office.Tools.Ribbon.RibbonTab RgMateTab;
        private Microsoft.Office.Tools.Ribbon.RibbonGroup group2;
        private Microsoft.Office.Tools.Ribbon.RibbonButton btnGeometry;
        private Microsoft.Office.Tools.Ribbon.RibbonButton btnWords;
        private Microsoft.Office.Tools.Ribbon.RibbonButton btn4Line;
        public Microsoft.Office.Tools.Ribbon.RibbonGroup LoginGroup;
        public Microsoft.Office.Tools.Ribbon.RibbonButton login;
        public Microsoft.Office.Tools.Ribbon.RibbonMenu userMenu;
        public Microsoft.Office.Tools.Ribbon.RibbonButton BtnVersion;
        public Microsoft.Office.Tools.Ribbon.RibbonButton BtnAdvise;
        private Microsoft.Office.Tools.Ribbon.RibbonButton BtnHelp; 
        public Microsoft.Office.Tools.Ribbon.RibbonButton BtnAbout;
        public Microsoft.Office.Tools.Ribbon.RibbonButton logOutBtn;
        public Microsoft.Office.Tools.Ribbon.RibbonGroup gpResource;
        public Microsoft.Office.Tools.Ribbon.RibbonButton btnSave;
        public Microsoft.Office.Tools.Ribbon.RibbonButton btnInsertResouce;
        public Microsoft.Office.Tools.Ribbon.RibbonGroup group1;
        public Microsoft.Office.Tools.Ribbon.RibbonMenu menuClassActions;
        public Microsoft.Office.Tools.Ribbon.RibbonGroup group3;
        public Microsoft.Office.Tools.Ribbon.RibbonButton BtnScan;
        private Microsoft.Office.Tools.Ribbon.RibbonMenu MenuMyPhone;
        private Microsoft.Office.Tools.Ribbon.RibbonButton btnTakePicture;
        private Microsoft.Office.Tools.Ribbon.RibbonButton btnLiteracy;
        private Microsoft.Office.Tools.Ribbon.RibbonButton btnPhoto;
        private Microsoft.Office.Tools.Ribbon.RibbonButton btnChn;

        #endregion
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "16.0.0.0")]
    internal sealed class ThisRibbonCollection : Microsoft.Office.Tools.Ribbon.RibbonCollectionBase
    {
        internal MateRibbon MateRibbon
        {
            get { return this.GetRibbon<MateRibbon>(); }
        }

        internal ThisRibbonCollection(Microsoft.Office.Tools.Ribbon.RibbonFactory factory)
            : base(factory)
        {
        }
    }
}
