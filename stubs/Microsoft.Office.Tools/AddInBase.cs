// Stands in for Microsoft.Office.Tools.AddInBase (the VSTO runtime): the base of an add-in's
// ThisAddIn. The host makes the add-in with its Factory and a service provider that hands out the
// host application (GetService(typeof(Application))), starts it with PerformStartup (Initialize,
// then FinishInitialization, which raises Startup) and ends it with PerformShutdown.
namespace Microsoft.Office.Tools
{
    using System;

    public class AddInBase
    {
        readonly IServiceProvider serviceProvider;

        protected AddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            this.serviceProvider = serviceProvider;
        }

        public event EventHandler Startup;

        public event EventHandler Shutdown;

        protected virtual void Initialize()
        {
        }

        protected virtual void FinishInitialization()
        {
        }

        protected virtual void OnStartup()
        {
            Startup?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnShutdown()
        {
            Shutdown?.Invoke(this, EventArgs.Empty);
        }

        protected T GetHostItem<T>(Type type, string cookie)
        {
            return (T)serviceProvider.GetService(type);
        }

        public void PerformStartup()
        {
            Initialize();
            FinishInitialization();
        }

        public void PerformShutdown()
        {
            OnShutdown();
        }
    }
}
