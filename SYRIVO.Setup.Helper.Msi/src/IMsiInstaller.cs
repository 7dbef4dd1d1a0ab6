namespace SYRIVO.Setup.Helper.Msi
{
    /// <summary>
    /// Installs a Windows Installer patch (MSP).
    /// </summary>
    public interface IMsiInstaller
    {
        /// <summary>
        /// Applies the patch file with <see cref="MsiInstallerPerApi.DEFAULT_COMMANDLINE"/>.
        /// </summary>
        /// <param name="file">The patch file.</param>
        /// <returns>The Windows Installer result.</returns>
        MsiError InstallMsp(string file);

        /// <summary>
        /// Applies the patch file with the given property settings.
        /// </summary>
        /// <param name="file">The patch file.</param>
        /// <param name="commandLine">The command line ("PROPERTY=value ...").</param>
        /// <returns>The Windows Installer result.</returns>
        MsiError InstallMsp(string file, string commandLine);
    }
}
