namespace SYRIVO.Setup.Updater.TrayApp
{
    using System;
    using SYRIVO.Helper.Diagnostics;
    using SYRIVO.Setup.Helper.SharedMemory;
    using SYRIVO.Setup.Updater.Data;

    /// <summary>
    /// Die Mailbox der Tray-App für Aufträge anderer Prozesse (Shared Memory): "OpenMainWindow"
    /// öffnet das Hauptfenster, "SearchForPatches" startet die Suche nach Updates.
    /// </summary>
    public class ExternalSmCommunicator : IDisposable
    {
        #region Members

        /// <summary>
        /// Der Name der Mailbox der Tray-App.
        /// </summary>
        public const string MAILBOX_NAME = "UpdaterTrayApp";

        private const int MAILBOX_SIZE = 65535;

        private ProcessMailBox _mailBox;

        private MailWatcher _mailWatcher;

        #endregion Members

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ExternalSmCommunicator"/> class and watches its mailbox.
        /// </summary>
        public ExternalSmCommunicator()
        {
            _mailBox = new ProcessMailBox(MAILBOX_NAME, MAILBOX_SIZE);
            _mailWatcher = new MailWatcher(_mailBox);
            _mailWatcher.NewMailArrived += mailWatcher_NewMailArrived;
        }

        #endregion Constructors

        #region Events

        /// <summary>
        /// Raised when a mail orders to open the main window.
        /// </summary>
        public event EventHandler OpenMainWindowOrdered;

        /// <summary>
        /// Raised when a mail orders a search for patches.
        /// </summary>
        public event EventHandler SearchForPatchesOrdered;

        #endregion Events

        #region Methods

        private void mailWatcher_NewMailArrived(object sender, NewMailEventArgs e)
        {
            var mailCommand = e.NewContent.Obj as MailCommand;
            if (mailCommand == null)
            {
                return;
            }

            LoggingManager.TraceInformation("ExternalSmCommunicator: " + mailCommand);
            EventHandler handler = null;
            switch (mailCommand.Command)
            {
                case MailCommands.OpenMainWindow:
                    handler = OpenMainWindowOrdered;
                    break;

                case MailCommands.SearchForPatches:
                    handler = SearchForPatchesOrdered;
                    break;
            }

            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #endregion Methods

        #region IDisposable

        /// <summary>
        /// Stops watching the mailbox.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && _mailWatcher != null)
            {
                _mailWatcher.NewMailArrived -= mailWatcher_NewMailArrived;
                _mailWatcher.Dispose();
                _mailWatcher = null;
            }
        }

        #endregion IDisposable
    }
}
