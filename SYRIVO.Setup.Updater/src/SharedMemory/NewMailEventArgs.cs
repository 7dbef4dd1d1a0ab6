using System;

namespace SYRIVO.Setup.Helper.SharedMemory
{
    /// <summary>
    /// Carries the mail a <see cref="MailWatcher"/> took out of its mailbox.
    /// </summary>
    public class NewMailEventArgs : EventArgs
    {
        public NewMailEventArgs(MailObject newContent)
        {
            this.NewContent = newContent;
        }

        /// <summary>
        /// Gets the mail that arrived.
        /// </summary>
        public MailObject NewContent { get; private set; }
    }
}
