// Stand-in for the WiX DTF API Microsoft.Deployment.WindowsInstaller (Windows Installer, msi.dll):
// the exception its calls throw, carrying the Windows Installer error code.
namespace Microsoft.Deployment.WindowsInstaller
{
    using System;

    /// <summary>A Windows Installer call failed; <see cref="ErrorCode"/> holds its error code.</summary>
    [Serializable]
    public class InstallerException : SystemException
    {
        private readonly int errorCode;

        internal InstallerException(int errorCode, string msg)
            : base(msg)
        {
            this.errorCode = errorCode;
        }

        /// <summary>Gets the Windows Installer error code (for example 1642), 0 when there is none.</summary>
        public int ErrorCode
        {
            get { return this.errorCode; }
        }
    }
}
