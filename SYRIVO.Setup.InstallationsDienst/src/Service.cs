/*
 * Hosts the installation controller as a Windows service. OnStart queues the controller's Start on
 * a thread-pool thread, and OnStop and OnShutdown call its Stop. Unhandled exceptions anywhere in
 * the process are written to the trace.
 */
using SYRIVO.Setup.InstallationsDienst.BusinessLogik;
using System;
using System.ServiceProcess;
using System.Threading;

namespace SYRIVO.Setup.InstallationsDienst
{
    public partial class Service : ServiceBase
    {
        /// <summary>
        /// One controller per service instance, shared by the start thread and the stop and
        /// shutdown callbacks.
        /// </summary>
        IController _controller = new Controller();

        public Service()
        {
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            InitializeComponent();

            // With AutoLog off, start and stop are not written to the event log automatically; the
            // shutdown entry below is written explicitly.
            AutoLog = false;
            CanPauseAndContinue = false;
            CanShutdown = true;
            CanStop = true;
        }

        protected override void OnShutdown()
        {
            base.OnShutdown();

            // Checked before Stop, which waits until the running installation has ended.
            var isBusy = _controller.IsBusy;
            _controller.Stop();

            if (isBusy)
            {
                EventLog.WriteEntry("System is being shut down, running installation process interrupted", System.Diagnostics.EventLogEntryType.Error);
            }
        }

        protected override void OnStart(string[] args)
        {
            // Asks the service control manager for 30 more seconds before the start counts as
            // failed. mono-service has none to ask (NotImplementedException); the start goes on.
            try
            {
                RequestAdditionalTime(30000);
            }
            catch (NotImplementedException)
            {
            }
            
            // Because Start runs off the service thread, OnStart returns without waiting for it;
            // an exception thrown inside Start reaches the UnhandledException handler.
            ThreadPool.QueueUserWorkItem((arg) =>
                                             {
                                                 _controller.Start();
                                             });
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            System.Diagnostics.Trace.TraceError(string.Format("Unhandeled Exception {1}{0}", e.ExceptionObject.ToString(), Environment.NewLine));
        }

        protected override void OnStop()
        {
            _controller.Stop();
        }
    }
}
