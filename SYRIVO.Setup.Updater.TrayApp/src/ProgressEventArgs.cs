using System;

namespace SYRIVO.Setup.Updater.TrayApp
{
    /// <summary>
    /// Ereignisargumente für das ProgressChange-Ereignis der <see cref="PatchDownloadManager"/>-Klasse.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        #region Members (1)

        // Private Members (1) 

        private string progressMessage;

        #endregion Members 

        #region Constructors (1)

        // Public Constructors (1) 

        /// <summary>
        /// Create a new instance of the <see cref="ProgressEventArgs"/> class.
        /// </summary>
        /// <param name="progressMessage"></param>
        public ProgressEventArgs(string progressMessage)
        {
            // The message is stored as given, null included, and cannot be changed afterwards
            // because the property is read-only.
            this.progressMessage = progressMessage;
        }

        #endregion Constructors 

        #region Properties (1)

        // Public Properties (1) 

        /// <summary>
        /// Gets the value the progress variable is currently set to.
        /// </summary>
        public string ProgressMessage
        {
            get { return this.progressMessage; }
        }

        #endregion Properties 
    }
}
