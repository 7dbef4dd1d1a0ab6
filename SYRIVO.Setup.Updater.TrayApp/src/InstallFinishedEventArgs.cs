using System;

using SYRIVO.Setup.Helper.Msi;

namespace SYRIVO.Setup.Updater.TrayApp
{
    /// <summary>
    /// Ereignisargumente für das IntallFinish-Ereignis
    /// </summary>
    public class InstallFinishedEventArgs : EventArgs
    {
        #region Members (1)

        // Private Members (1)

        private MsiError msiErrorCode;

        #endregion Members 

        /// <summary>
        /// Create a new instance of the <see cref="InstallFinishedEventArgs"/> class.
        /// </summary>
        /// <param name="msiErrorCode"></param>
        public InstallFinishedEventArgs(MsiError msiErrorCode)
        {
            // The code is fixed at construction. There is no setter, so event handlers cannot
            // replace it.
            this.msiErrorCode = msiErrorCode;
        }

        /// <summary>
        /// Gets the msi return code
        /// </summary>
        public MsiError MsiErrorCode
        {
            get { return msiErrorCode; }
        }
    }
}
