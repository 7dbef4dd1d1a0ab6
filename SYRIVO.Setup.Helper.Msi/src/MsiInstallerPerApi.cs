namespace SYRIVO.Setup.Helper.Msi
{
    /// <summary>
    /// Installs a patch by the Windows Installer API (MsiApplyPatch). Here the API is reached through
    /// the Windows Installer stand-in (stubs/WindowsInstaller).
    /// </summary>
    public class MsiInstallerPerApi : IMsiInstaller
    {
        /// <summary>
        /// The command line of an installation that names none: install silently, never reboot.
        /// </summary>
        public const string DEFAULT_COMMANDLINE = "REBOOT=ReallySuppress";

        /// <summary>
        /// Gets the message of the last failed installation (of either installer), empty after a
        /// successful one.
        /// </summary>
        public static string LastError { get; internal set; }

        public MsiError InstallMsp(string file)
        {
            return this.InstallMsp(file, DEFAULT_COMMANDLINE);
        }

        public MsiError InstallMsp(string file, string commandLine)
        {
            // msi.dll (MsiApplyPatch) is not here: the call goes through the Windows Installer stand-in.
            return MsiInstallerPerDtf.ApplyPatch(file, commandLine);
        }
    }
}
