namespace SYRIVO.Setup.Helper.Msi
{
    //Required references:
    // 1) System.Configuration
    
    using System;
    using System.Configuration;
    using System.Collections.Generic;
    using System.Linq;

    using Microsoft.Deployment.WindowsInstaller;
    using System.Security;
    using System.Security.Principal;

    public class MsiInstallerPerDtf : IMsiInstaller
    {
        private IEnumerable<Guid> GetPatchesList(int dtfNumber)
        {
            // dtfNumber must have exactly two digits to give a valid product code; 14 yields
            // "{50100000-0109-1400-81A1-000000000001}".
            string filter = "{50100000-0109-" + dtfNumber.ToString() + "00-81A1-000000000001}";

            // Null patch code and user SID with All contexts and states list every patch for this
            // product, for the machine and all users.
            foreach (var patch in 
                Microsoft.Deployment.WindowsInstaller.PatchInstallation.GetPatches(
                    null, filter, null,
                    Microsoft.Deployment.WindowsInstaller.UserContexts.All,
                    Microsoft.Deployment.WindowsInstaller.PatchStates.All)
                )
            {
                // Runs lazily, once per item enumerated.
                Guid guid = new Guid(patch.PatchCode);
                yield return guid;
            }

            yield break;
        }
    }
}
