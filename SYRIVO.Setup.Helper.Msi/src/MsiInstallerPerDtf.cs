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
        public MsiError InstallMsp(string file)
        {
            return this.InstallMsp(file, MsiInstallerPerApi.DEFAULT_COMMANDLINE);
        }

        public MsiError InstallMsp(string file, string commandLine)
        {
            return ApplyPatch(file, commandLine);
        }

        /// <summary>
        /// Gets the product codes of the products installed under the upgrade code.
        /// </summary>
        /// <param name="upgradeCode">The upgrade code.</param>
        /// <returns>The product codes.</returns>
        public static IEnumerable<Guid> GetProductCodes(Guid upgradeCode)
        {
            return ProductInstallation.GetRelatedProducts(upgradeCode.ToString("B"))
                .Select(product => new Guid(product.ProductCode)).ToList();
        }

        /// <summary>
        /// Gets the patch codes of the patches applied to the product.
        /// </summary>
        /// <param name="productCode">The product code.</param>
        /// <returns>The patch codes.</returns>
        public static IEnumerable<Guid> GetInstalledPatchCodes(Guid productCode)
        {
            return PatchInstallation.GetPatches(null, productCode.ToString("B").ToUpperInvariant(), null, UserContexts.All, PatchStates.Applied)
                .Select(patch => new Guid(patch.PatchCode)).ToList();
        }

        /// <summary>
        /// Applies the patch and maps a failure to its error code, keeping its message in
        /// <see cref="MsiInstallerPerApi.LastError"/>.
        /// </summary>
        internal static MsiError ApplyPatch(string file, string commandLine)
        {
            MsiInstallerPerApi.LastError = string.Empty;
            try
            {
                Installer.ApplyPatch(file, commandLine);
                return MsiError.ERROR_SUCCESS;
            }
            catch (Microsoft.Deployment.WindowsInstaller.InstallerException ex)
            {
                MsiInstallerPerApi.LastError = ex.Message;
                return ex.ErrorCode == 0 ? MsiError.ERROR_INSTALL_FAILURE : (MsiError)ex.ErrorCode;
            }
        }

        private IEnumerable<Guid> GetPatchesList(int dtfNumber)
        {
            // dtfNumber must have exactly two digits to give a valid product code; 14 yields
            // "{50100000-0109-1400-81A1-000000000001}".
            string filter = "{50100000-0109-" + dtfNumber.ToString() + "00-81A1-000000000001}";

            // Null patch code and the user SID "S-1-1-0" (Everyone) with All contexts and states list
            // every patch for this product, for the machine and all users.
            foreach (var patch in 
                Microsoft.Deployment.WindowsInstaller.PatchInstallation.GetPatches(
                    null, filter, "S-1-1-0",
                    Microsoft.Deployment.WindowsInstaller.UserContexts.All,
                    Microsoft.Deployment.WindowsInstaller.PatchStates.All)
                )
            {
                // Runs lazily, once per item enumerated.
                yield return new Guid(patch.PatchCode);
            }

            yield break;
        }
    }
}
