using System;
using System.Runtime.CompilerServices;
using System.Threading;
using Com.Zenvelin.NamedPipe;
using SollaRo.Applications;

namespace SollaRo
{
    public partial class ThisAddIn
    {
        private MateAddinMsgDealHelper mateAddinMsgDealHelper;

        /// <summary>
        /// PowerPoint has loaded the add-in. The WPF App gives the add-in's windows and the pipe
        /// handlers a dispatcher on PowerPoint's thread; the office application follows the
        /// presentations; DataLayer and MateAddinMsgDealHelper take LoginMain's and MateAddin's
        /// messages, and then the pipe to LoginMain starts (a pipe already started stays).
        /// </summary>
        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            // WPF makes its App only on an STA thread, PowerPoint's UI thread; the tests start the
            // add-in on another thread, where no WPF runs, and go without it
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                StartApp();
            }
            OfficeApplication.GetInstance().Init(this.Application);
            DataLayer.Instance.OfficApplication = OfficeApplication.GetInstance();
            DataLayer.Instance.Init();
            mateAddinMsgDealHelper = new MateAddinMsgDealHelper();
            mateAddinMsgDealHelper.Initial();
            PipeInterfaces.Instances().Start("LoginMainPipe", false);
        }

        /// <summary>
        /// Apart from ThisAddIn_Startup, so that only a start on an STA thread loads WPF.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void StartApp()
        {
            if (System.Windows.Application.Current == null)
            {
                App app = new App { ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown };
                app.InitializeComponent();
                app.Start();
            }
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            mateAddinMsgDealHelper.Dispose();
            OfficeApplication.GetInstance().Dispose();
            DataLayer.Instance.UnInit();
        }

        private void InternalStartup()
        {
            this.Startup += new EventHandler(ThisAddIn_Startup);
            this.Shutdown += new EventHandler(ThisAddIn_Shutdown);
        }
    }
}
