// Stand-in for the WiX DTF API Microsoft.Deployment.WindowsInstaller (Windows Installer, msi.dll):
// queries of installed products and applied patches, answered from the store file (InstallerStore).
namespace Microsoft.Deployment.WindowsInstaller
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>An installed product.</summary>
    public class ProductInstallation
    {
        private readonly InstallerStore.ProductEntry entry;

        private ProductInstallation(InstallerStore.ProductEntry entry)
        {
            this.entry = entry;
        }

        /// <summary>Gets the product code as "{XXXXXXXX-...}".</summary>
        public string ProductCode
        {
            get { return InstallerStore.Braced(this.entry.ProductCode); }
        }

        public string ProductName
        {
            get { return this.entry.Name; }
        }

        public Version ProductVersion
        {
            get { return this.entry.Version; }
        }

        /// <summary>
        /// Gets the installed products of the upgrade code (MsiEnumRelatedProducts).
        /// </summary>
        /// <exception cref="ArgumentException">The upgrade code is no GUID.</exception>
        public static IEnumerable<ProductInstallation> GetRelatedProducts(string upgradeCode)
        {
            Guid code;
            if (!Guid.TryParse(upgradeCode, out code))
            {
                throw new ArgumentException("Invalid upgrade code: " + upgradeCode, "upgradeCode");
            }
            return InstallerStore.Load().Products.Where(p => p.UpgradeCode == code).Select(p => new ProductInstallation(p)).ToList();
        }
    }

    /// <summary>A patch applied to an installed product.</summary>
    public class PatchInstallation
    {
        private readonly InstallerStore.PatchEntry entry;

        private PatchInstallation(InstallerStore.PatchEntry entry)
        {
            this.entry = entry;
        }

        /// <summary>Gets the patch code as "{XXXXXXXX-...}".</summary>
        public string PatchCode
        {
            get { return InstallerStore.Braced(this.entry.PatchCode); }
        }

        /// <summary>Gets the product code of the patched product as "{XXXXXXXX-...}".</summary>
        public string ProductCode
        {
            get { return InstallerStore.Braced(this.entry.ProductCode); }
        }

        /// <summary>
        /// Gets the patches (MsiEnumPatchesEx). A null code matches every patch or product; the stand-in
        /// keeps all patches per machine in the state Applied, so they are listed when the contexts
        /// include Machine and the states include Applied.
        /// </summary>
        public static IEnumerable<PatchInstallation> GetPatches(string patchCode, string targetProductCode, string userSid, UserContexts context, PatchStates states)
        {
            Guid? patch = patchCode == null ? (Guid?)null : new Guid(patchCode);
            Guid? product = targetProductCode == null ? (Guid?)null : new Guid(targetProductCode);
            if ((context & UserContexts.Machine) == 0 || (states & PatchStates.Applied) == 0)
            {
                return Enumerable.Empty<PatchInstallation>();
            }
            return InstallerStore.Load().Patches
                .Where(p => (patch == null || p.PatchCode == patch) && (product == null || p.ProductCode == product))
                .Select(p => new PatchInstallation(p)).ToList();
        }
    }
}
