using System;
using System.Collections.Generic;
using System.Diagnostics;

using SYRIVO.Helper.Common;
using SYRIVO.Helper.Diagnostics;
using SYRIVO.Setup.Helper.Msi;
using SYRIVO.Setup.Updater.Data;
using SYRIVO.Setup.Updater.Model.Properties;

namespace SYRIVO.Setup.Updater.TrayApp
{
	/// <summary>
	/// Statische Hilfsklasse für lokale Installationen und Abfragen.
	/// </summary>
	public static class LocalInstallation
	{
		#region Methods (1) 

		// Public Methods (1) 

		/// <summary>
		/// Marshals all products and its corresponding informations, such as patches et alia contained by the specified Windows Installer database for 
		/// an UpgradeCode known to Windows Installer.
		/// </summary>
		/// <param name="upgradeCodes">The object collection of upgradecodes.</param>
		/// <returns>All <see cref="Product">products</see> are marshaled into a <see cref="ProductCollection">ProductCollection</see></returns>
		public static ProductCollection GetInstalledProductsFromUpgradeCodes(IEnumerable<Guid> upgradeCodes)
		{
			var result = new ProductCollection();
			try
			{
				IList<Guid> upgradeCodesToDelete = new List<Guid>();
				foreach (var upgradeCode in upgradeCodes)
				{
					var actualProduct = new Product();
					var version = string.Empty;
					var name = string.Empty;
					// Windows Installer expects a braced GUID. Guid.ToString() gives the
					// hyphenated form without braces in lower case, so braces are added here,
					// giving "{xxxxxxxx-...}".
					var upgradeCodeAsMsiString = "{" + upgradeCode.ToString() + "}";

					bool isInstalled = MsiWrapper.IsInstalled(upgradeCodeAsMsiString);
					LoggingManager.TraceInformation("'{0}' is installed: {1}".FormatString(upgradeCodeAsMsiString, isInstalled));
					var simulatedUpgrade = Settings.Default.SimulatedUpgradeCodes;
					bool isUpgradeSimulated = false;
					int arrayIndex = -1;
					if (simulatedUpgrade.Count > 0)
					{
						for (int i = 0; i < simulatedUpgrade.Count; i++)
						{
							// The match is a case-insensitive substring test, so an entry may hold
							// the code with or without braces, or as "upgradeGuid@productGuid".
							// The first matching entry wins.
							if (simulatedUpgrade[i].ToUpper().Contains(upgradeCode.ToString().ToUpper()) || simulatedUpgrade[i].ToUpper().Contains(upgradeCodeAsMsiString.ToUpper()))
							{
								arrayIndex = i;
								break;
							}
						}
						isUpgradeSimulated = (arrayIndex > -1);
					}

					// A simulated entry counts as installed even when Windows Installer reports it
					// is not.
					isInstalled |= isUpgradeSimulated;

					if (isInstalled)
					{
						try
						{
							if (isUpgradeSimulated)
							{
								version = "99.9.9"; // simulate a very new version which does not exist now
								name = "Edifactconnector";
							}
							else
							{
								version = MsiWrapper.GetVersion(upgradeCodeAsMsiString);
								name = MsiWrapper.GetProductName(upgradeCodeAsMsiString);
							}
						}
						catch (MSIWrapperException ex)
						{
							LoggingManager.TraceWarning(ex.ToString());
						}

						// An empty version, whether from a logged MSIWrapperException or from the
						// lookup itself, leaves this product out of the result.
						if (!string.IsNullOrEmpty(version))
						{
							var currentVersion = VersionType.CreateVersion(version);
							actualProduct.DisplayName = name;
							actualProduct.UpgradeCode = upgradeCode;
							actualProduct.CurrentVersion = currentVersion;

							IEnumerable<Guid> productCodes;
							// A simulated entry must contain '@' followed by a valid GUID.
							// Otherwise Split(...)[1] or the Guid constructor throws, and the
							// exception is logged and rethrown below.
							if (isUpgradeSimulated)
							{
								// simulate no patch to load
								productCodes = new List<Guid>() { new Guid(simulatedUpgrade[arrayIndex].Split(new[] { '@' })[1]) }; // old format is upgradeGuid@productGuid
							}
							else
							{
								// query real productCodes by upgradeCode
                                productCodes = MsiInstallerPerDtf.GetProductCodes(upgradeCode);
							}

							// post installed patches
							var report = new System.Text.StringBuilder("Liste installierter Updates\r\n");
							report.AppendLine();
							report.AppendLine("  ProductName : {0}".FormatString(actualProduct.DisplayName));
							report.AppendLine("  Version     : {0}".FormatString(currentVersion));

							actualProduct.Packages = new PatchCollection();
							foreach (Guid productCode in productCodes)
							{
								report.AppendLine("  ProductCode : {0}".FormatString(productCode));
								// Each product code is added as a MajorUpgrade first, followed by
								// its installed patches, so Packages stays grouped per product
								// code.
								actualProduct.Packages.Add(new MajorUpgrade() { ProductCode = productCode });
								foreach (Guid packageCode in MsiInstallerPerDtf.GetInstalledPatchCodes(productCode))
								{
									report.AppendLine("  PackageCode : {0}".FormatString(packageCode));									
									actualProduct.Packages.Add(new Data.Patch() { PackageCode = packageCode, ProductCode = productCode });
								}
							}
							LoggingManager.TraceInformation(report.ToString());

							// add actual result
							result.Add(actualProduct);
						}
						else
						{
							upgradeCodesToDelete.Add(upgradeCode);
						}
					}
				}
				return result;
			}
			catch (Exception ex)
			{
				LoggingManager.TraceException(ex);
				// The exception is logged and rethrown, and the finally block flushes the trace in
				// both cases. An empty upgradeCodes yields an empty collection.
				throw;
			}
			finally
			{
				Trace.Flush();
			}
		}

		#endregion Methods 
	}
}
