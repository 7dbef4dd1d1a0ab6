using System;

namespace SYRIVO.Setup.Updater.TrayApp
{
    /// <summary>
    /// Ereignisargumente für das NewMessage-Ereignis der <see cref="PatchDownloadManager"/>-Klasse.
    /// </summary>
    public class NewMessageEventArgs : EventArgs
    {
        #region Members (1)

        private string message;

        #endregion Members 

        #region Constructors (1)

        /// <summary>
        /// Create a new instance of the <see cref="NewMessageEventArgs"/> class.
        /// </summary>
        /// <param name="message">The message of the downloader.</param>
        public NewMessageEventArgs(string message)
        {
            this.message = message;
        }

        #endregion Constructors 

        #region Properties (1)

        /// <summary>
        /// Gets the message of the downloader.
        /// </summary>
        public string Message
        {
            get { return this.message; }
        }

        #endregion Properties 
    }
}
