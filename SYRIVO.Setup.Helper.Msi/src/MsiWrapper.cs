namespace SYRIVO.Setup.Helper.Msi
{
    using System;
    using System.Linq;

    using Microsoft.Deployment.WindowsInstaller;

    /// <summary>
    /// Queries Windows Installer for the product installed under an upgrade code.
    /// </summary>
    public static class MsiWrapper
    {
        /// <summary>
        /// Determines whether a product of the upgrade code is installed.
        /// </summary>
        /// <param name="upgradeCode">The upgrade code as "{xxxxxxxx-...}".</param>
        /// <returns><c>true</c> if a product of the upgrade code is installed.</returns>
        public static bool IsInstalled(string upgradeCode)
        {
            return GetRelatedProducts(upgradeCode).Any();
        }

        /// <summary>
        /// Gets the version of the product installed under the upgrade code.
        /// </summary>
        /// <param name="upgradeCode">The upgrade code as "{xxxxxxxx-...}".</param>
        /// <returns>The product version, e.g. "1.2.3".</returns>
        /// <exception cref="MSIWrapperException">No product of the upgrade code is installed.</exception>
        public static string GetVersion(string upgradeCode)
        {
            return GetProduct(upgradeCode).ProductVersion.ToString();
        }

        /// <summary>
        /// Gets the name of the product installed under the upgrade code.
        /// </summary>
        /// <param name="upgradeCode">The upgrade code as "{xxxxxxxx-...}".</param>
        /// <returns>The product name.</returns>
        /// <exception cref="MSIWrapperException">No product of the upgrade code is installed.</exception>
        public static string GetProductName(string upgradeCode)
        {
            return GetProduct(upgradeCode).ProductName;
        }

        private static ProductInstallation GetProduct(string upgradeCode)
        {
            var product = GetRelatedProducts(upgradeCode).FirstOrDefault();
            if (product == null)
            {
                throw new MSIWrapperException("No product is installed for the upgrade code " + upgradeCode);
            }
            return product;
        }

        private static ProductInstallation[] GetRelatedProducts(string upgradeCode)
        {
            try
            {
                return ProductInstallation.GetRelatedProducts(upgradeCode).ToArray();
            }
            catch (Exception ex) when (ex is ArgumentException || ex is Microsoft.Deployment.WindowsInstaller.InstallerException)
            {
                throw new MSIWrapperException("Windows Installer query failed for the upgrade code " + upgradeCode, ex);
            }
        }
    }
}
