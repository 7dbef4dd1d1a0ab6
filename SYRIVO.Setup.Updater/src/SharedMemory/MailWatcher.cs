using System;
using System.Diagnostics;
using System.Threading;

namespace SYRIVO.Setup.Helper.SharedMemory
{
    /// <summary>
    /// Polls a <see cref="ProcessMailBox"/> and raises <see cref="NewMailArrived"/> for every mail
    /// it takes out. The event is raised on a pool thread, so a long handler does not hold back
    /// the next mail.
    /// </summary>
    public class MailWatcher : IDisposable
    {
        #region Fields

        private const int POLL_INTERVAL = 100;

        private readonly ProcessMailBox _mailBox;
        private Timer _timer;

        #endregion

        #region Constructors

        public MailWatcher(ProcessMailBox mailBox)
        {
            if (mailBox == null)
            {
                throw new ArgumentNullException("mailBox");
            }
            _mailBox = mailBox;
            _timer = new Timer(Poll, null, POLL_INTERVAL, POLL_INTERVAL);
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when a mail was taken out of the mailbox.
        /// </summary>
        public event EventHandler<NewMailEventArgs> NewMailArrived;

        #endregion

        #region Methods

        private void Poll(object state)
        {
            try
            {
                MailObject mail;
                while (_timer != null && _mailBox.TryReadContent(out mail))
                {
                    var handler = NewMailArrived;
                    if (handler != null)
                    {
                        handler(this, new NewMailEventArgs(mail));
                    }
                }
            }
            catch (Exception exc)
            {
                Trace.TraceError("MailWatcher {0}: {1}", _mailBox.Name, exc);
            }
        }

        public void Dispose()
        {
            var timer = _timer;
            _timer = null;
            if (timer != null)
            {
                timer.Dispose();
            }
        }

        #endregion
    }
}
