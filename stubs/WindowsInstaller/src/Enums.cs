// Stand-in for the WiX DTF API Microsoft.Deployment.WindowsInstaller (Windows Installer, msi.dll):
// the enumerations that SYRIVO.Setup.Helper.Msi passes to PatchInstallation.GetPatches.
// Values as in the Windows Installer API (MSIINSTALLCONTEXT, MSIPATCHSTATE).
namespace Microsoft.Deployment.WindowsInstaller
{
    using System;

    /// <summary>Installation contexts. The stand-in keeps every product and patch per machine.</summary>
    [Flags]
    public enum UserContexts
    {
        None = 0,
        UserManaged = 1,
        UserUnmanaged = 2,
        Machine = 4,
        All = UserManaged | UserUnmanaged | Machine,
    }

    /// <summary>Patch states. The stand-in records every applied patch as <see cref="Applied"/>.</summary>
    [Flags]
    public enum PatchStates
    {
        None = 0,
        Applied = 1,
        Superseded = 2,
        Obsoleted = 4,
        Registered = 8,
        All = Applied | Superseded | Obsoleted | Registered,
    }
}
