namespace Com.Zenvelin.MateAddin.Properties
{
    /// <summary>
    /// The program's pictures (Resources.resx; blank placeholders until the real icons come).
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
                    resourceMan = new global::System.Resources.ResourceManager("Com.Zenvelin.MateAddin.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// The "loading" icon of the phone-transfer box.
        /// </summary>
        internal static System.Drawing.Bitmap ico_jiazaizhong
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("ico_jiazaizhong"); }
        }
    }
}
