namespace SYRIVO.Setup.Helper.Msi
{
    using System;

    /// <summary>
    /// An installation failed; <see cref="MsiErrorCode"/> tells why.
    /// </summary>
    [Serializable]
    public class InstallerException : Exception
    {
        private readonly MsiError msiErrorCode;

        public InstallerException(MsiError msiErrorCode)
            : this(msiErrorCode, "Installation failed: " + msiErrorCode)
        {
        }

        public InstallerException(MsiError msiErrorCode, string message)
            : base(message)
        {
            this.msiErrorCode = msiErrorCode;
        }

        /// <summary>
        /// Gets the Windows Installer error code of the failed installation.
        /// </summary>
        public MsiError MsiErrorCode
        {
            get { return this.msiErrorCode; }
        }
    }
}
