using System;

namespace SYRIVO.Setup.Updater.TrayApp
{
    /// <summary>
    /// Ereignisargumente für das ErrorOccured-Ereignis von <see cref="Controller"/>, <see cref="PatchDownloadManager"/> und <see cref="InstallerClient"/>.
    /// </summary>
    public class ErrorOccuredEventArgs : EventArgs
    {
        #region Members (3)

        private string message;

        private ErrorOccuredType errorType;

        private bool manuallyInitated;

        #endregion Members 

        #region Constructors (2)

        /// <summary>
        /// Create a new instance of the <see cref="ErrorOccuredEventArgs"/> class.
        /// </summary>
        /// <param name="message">The error message.</param>
        /// <param name="errorType">Whether the error happened before or after the installation began.</param>
        public ErrorOccuredEventArgs(string message, ErrorOccuredType errorType)
            : this(message, errorType, false)
        {
        }

        /// <summary>
        /// Create a new instance of the <see cref="ErrorOccuredEventArgs"/> class.
        /// </summary>
        /// <param name="message">The error message.</param>
        /// <param name="errorType">Whether the error happened before or after the installation began.</param>
        /// <param name="manuallyInitated">Whether the failed action was started by the user.</param>
        public ErrorOccuredEventArgs(string message, ErrorOccuredType errorType, bool manuallyInitated)
        {
            this.message = message;
            this.errorType = errorType;
            this.manuallyInitated = manuallyInitated;
        }

        #endregion Constructors 

        #region Properties (3)

        /// <summary>
        /// Gets the error message.
        /// </summary>
        public string Message
        {
            get { return this.message; }
        }

        /// <summary>
        /// Gets whether the error happened before or after the installation began.
        /// </summary>
        public ErrorOccuredType ErrorType
        {
            get { return this.errorType; }
        }

        /// <summary>
        /// Gets whether the failed action was started by the user.
        /// </summary>
        public bool ManuallyInitated
        {
            get { return this.manuallyInitated; }
        }

        #endregion Properties 
    }
}
