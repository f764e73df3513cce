/*
 * Implements IContentModule for main-window pages, so a subclass supplies only its content, names,
 * index, icon, selection and Init/UnInit/SetInfo. The ID comes from the class's Guid attribute and
 * the version from its assembly. Setting FontIconValue makes bindings re-read FontIcon, which SR
 * resolves to a glyph. CompareTo orders pages by Index.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

namespace Com.Zenvelin.Plugin
{
    /// <summary>
    /// The base of the main window's pages. The ID is the class's [Guid]; pages sort by Index.
    /// </summary>
    public abstract class ContentModule : NotifyProperty, IContentModule
    {
        protected log4net.ILog log;

        private string fontIconValue;

        protected ContentModule()
        {
            // Created eagerly and named after the concrete page type, apart from the base class's
            // lazy Log.
            log = log4net.LogManager.GetLogger(GetType());
        }

        public virtual string ID
        {
            get
            {
                GuidAttribute guid = GetType().GetCustomAttribute<GuidAttribute>();
                // Without a [Guid] the full type name is the ID, so two pages of one class share
                // it.
                return guid != null ? guid.Value : GetType().FullName;
            }
        }

        public virtual string Version
        {
            get { return GetType().Assembly.GetName().Version.ToString(); }
        }

        public ModuleType ModuleType
        {
            get { return ModuleType.Content; }
        }

        public Func<int, string, string> ModulesHandler { get; set; }

        public abstract UIElement Content { get; }

        public abstract string Name { get; }

        public abstract string DisplayName { get; }

        public abstract double Index { get; }

        public abstract ImageSource Icon { get; }

        public abstract bool IsSelect { get; set; }

        /// <summary>
        /// The name of the page's font icon; FontIcon is its glyph.
        /// </summary>
        public string FontIconValue
        {
            get { return fontIconValue; }
            set
            {
                fontIconValue = value;
                // Raises FontIcon rather than FontIconValue, because FontIcon is the derived value
                // bindings show.
                SetPropretyChanged(this, "FontIcon");
            }
        }

        public virtual string FontIcon
        {
            // For a missing key starting with "icon_", SR returns "", so the glyph is blank.
            get { return SR.GetString(FontIconValue); }
        }

        public abstract bool Init();

        public abstract void UnInit();

        /// <summary>
        /// Information the host hands the module (the token).
        /// </summary>
        public abstract string SetInfo(int type, string info);

        public int CompareTo(object obj)
        {
            ContentModule other = obj as ContentModule;
            // Anything not a ContentModule yields -1; otherwise Index 1.5 against 2 gives -1, so
            // lower indexes come first.
            return other == null ? -1 : Index.CompareTo(other.Index);
        }
    }
}
