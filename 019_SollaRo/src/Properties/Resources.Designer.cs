namespace SollaRo.Properties
{
    /// <summary>
    /// The ribbon's pictures (Resources.resx; blank placeholders until the real icons come).
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("SollaRo.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static System.Drawing.Bitmap icon_login
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("icon_login"); }
        }

        internal static System.Drawing.Bitmap icon_ppt_rj_save
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("icon_ppt_rj_save"); }
        }

        internal static System.Drawing.Bitmap icon_ppt_rj_phone
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("icon_ppt_rj_phone"); }
        }

        internal static System.Drawing.Bitmap icon_camera
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("icon_camera"); }
        }

        internal static System.Drawing.Bitmap icon_ocr
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("icon_ocr"); }
        }

        internal static System.Drawing.Bitmap icon_img
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("icon_img"); }
        }

        internal static System.Drawing.Bitmap icon_xkgj_hz
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("icon_xkgj_hz"); }
        }

        internal static System.Drawing.Bitmap icon_xkgj_ltjh
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("icon_xkgj_ltjh"); }
        }

        internal static System.Drawing.Bitmap icon_xkgj_yycd
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("icon_xkgj_yycd"); }
        }

        internal static System.Drawing.Bitmap icon_xkgj_sxsg
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("icon_xkgj_sxsg"); }
        }

        internal static System.Drawing.Bitmap img_flag
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("img_flag"); }
        }
    }
}
