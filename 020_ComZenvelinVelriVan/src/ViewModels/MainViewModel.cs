/*
 * Exposes plugin content and window modules plus a shared global property object to a view, lazily
 * fetching the module set on first read and raising change notifications so bound lists refresh.
 */
using System.Windows;
using Com.Zenvelin.Plugin;

namespace Com.Zenvelin.VelriVan.ViewModels
{
    public class MainViewModel : NotifyProperty
    {
        private ToolModules toolModules;
        public ToolModules ToolModules
        {
            get
            {
                // Created on first read, and again on a later read after null has been assigned.
                if (toolModules == null)
                {
                    toolModules = ToolModules.Instances();
                }

                return toolModules;
            }
            set
            {
                if(toolModules != value)
                {
                    this.toolModules = value;
                }
                // Notifies the two derived list properties, which read through this one, on every
                // set even when the value is unchanged.
                this.SetPropretyChanged(this, "Modules");
                SetPropretyChanged(this, "WindowModules");
            }
        }

        public System.Collections.Generic.List<IContentModule> Modules
        {
            get
            {
                // This is reached only when Instances() returned null.
                if (ToolModules == null)
                    return null;

                return ToolModules.ContentModules;
            }
        }

        public System.Collections.Generic.List<IWindowModule> WindowModules
        {
            get
            {
                if (ToolModules == null)
                    return null;

                return ToolModules.WindowModules;
            }
        }

        public DataCenter.GlobalProperty Global
        {
            get
            {
                return Com.Zenvelin.VelriVan.DataCenter.GlobalProperty.Instance;
            }
        }

        public MainViewModel ()
        {
        }

        public void Init()
        {
            // Raised so bindings read the shared instance after initialization.
            SetPropretyChanged(this, "Global");
        }

        internal void UnInit()
        {
        }
    }
}
