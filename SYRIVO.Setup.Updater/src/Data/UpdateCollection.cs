/*
 * Holds the result of an update check and turns it into installation work. UpdateCollection
 * carries the bundles and checked products that were found. UpdateInstallationCollection wraps
 * each side into an installation collection and counts the entries that actually have something to
 * install. VersionType parses, prints and orders dotted version numbers with up to four parts.
 * Conversion runs one way only, from UpdateCollection into UpdateInstallationCollection through
 * its constructor.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using SYRIVO.Helper.Common;
using System.Linq;
using SYRIVO.Setup.Updater.Data;
using System.Runtime.Serialization;
using SYRIVO.Setup.InstallationsDienst.Interfaces;

namespace SYRIVO.Setup.Updater.Data
{
	[Serializable]
	public class UpdateCollection
	{
		public UpdateCollection()
		{
		}

		public BundleCollection Bundles { get; set; }

		public CheckedProductCollection Products { get; set; }

		public override string ToString()
		{
			return "Bundles: {0}{1}Products: {2}".FormatString(Bundles, Environment.NewLine, Products);
		}
	}

	/// <summary>
	/// Contains all afffected installable entities for an update.
	/// </summary>
	[Serializable]
	public class UpdateInstallationCollection
	{
		/// <summary>
		/// Updates this instance.
		/// </summary>
		public UpdateInstallationCollection()
		{
			// Both collections start out non-null, so a default instance can be filled without
			// null checks.
			this.BundleInstallations = new BundleInstallationCollection();
			this.ProductInstallations = new ProductInstallationCollection();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="UpdateInstallationCollection"/> class.
		/// </summary>
		/// <param name="updates">The updates.</param>
		public UpdateInstallationCollection(UpdateCollection updates)
		{
			// updates must not be null, because its Bundles property is read here without a check.
			// A null Products is replaced by an empty collection, so ProductInstallations is never
			// null after this constructor.
			this.BundleInstallations = new BundleInstallationCollection(updates.Bundles);
			if (updates.Products != null)
			{
				this.ProductInstallations = new ProductInstallationCollection(updates.Products);
			}
			else
			{
				this.ProductInstallations = new ProductInstallationCollection();
			}
		}

		/// <summary>
		/// Gets or sets the bundle installation.
		/// </summary>
		/// <value>The bundle installation.</value>
		public BundleInstallationCollection BundleInstallations { get; set; }

		/// <summary>
		/// Gets or sets the product installations.
		/// </summary>
		/// <value>The product installations.</value>
		public ProductInstallationCollection ProductInstallations { get; set; }

		/// <summary>
		/// Gets the count of files which will be downloaded.
		/// </summary>
		/// <value>The count of files.</value>
		public int Count
		{
			get
			{
				// Adds one for each bundle whose BundleToInstall has at least one descendant and
				// one for each product with at least one patch installation, however many each
				// contains. For example, three bundles of which two have descendants, plus one
				// product with four patches, give 2 + 1 = 3; a null side adds 0.
				int count = 0;
				if (this.BundleInstallations == null)
                {
                    count = 0;
                }
                else
				{
					IEnumerable<BundleInstallation> apps = from bundle in this.BundleInstallations
														   where bundle.BundleToInstall.Descendants.Count > 0
														   select bundle;
					
					count = apps.Count();
				}

				if (this.ProductInstallations != null)
				{					
					IEnumerable<ProductInstallation> prods = from product in this.ProductInstallations
															 where product.PatchInstallations.Count > 0
															 select product;

					count += prods.Count();
				}

                return count;				
			}
		}
	}

	[Serializable]
	public class VersionType : IVersionType, IComparable
	{
		public VersionType()
		{
			MajorVersion = 0;
			MinorVersion = 0;
			PatchVersion = 0;
			BuildVersion = 0;
		}

		public VersionType(string sVersion)
		{
			if (sVersion == null)
			{
				throw new ArgumentNullException("sVersion");
			}

			string[] parts = sVersion.Split('.');
			// Fewer than two dot-separated parts throws, so 5 is rejected while 5.1 becomes
			// 5.1.0.0.
			if (parts.Length < 2)
			{
				throw new ArgumentException("Version", sVersion);
			}

			uint major = 0;
			uint minor = 0;
			uint patch = 0;
			uint build = 0;

			UInt32.TryParse(parts[0], out major);
			UInt32.TryParse(parts[1], out minor);
			if (parts.Length > 2)
			{
				UInt32.TryParse(parts[2], out patch);
			}
			if (parts.Length > 3)
			{
				UInt32.TryParse(parts[3], out build);
			}

			MajorVersion = major;
			MinorVersion = minor;
			PatchVersion = patch;
			BuildVersion = build;
		}

		public VersionType(uint majorVersion, uint minorVersion)
		{
			MajorVersion = majorVersion;
			MinorVersion = minorVersion;
			PatchVersion = 0;
			BuildVersion = 0;
		}

		public VersionType(uint majorVersion, uint minorVersion, uint patchVersion)
		{
			MajorVersion = majorVersion;
			MinorVersion = minorVersion;
			PatchVersion = patchVersion;
			BuildVersion = 0;
		}

		public VersionType(uint majorVersion, uint minorVersion, uint patchVersion, uint buildVersion)
			: this(majorVersion, minorVersion, patchVersion)
		{
			BuildVersion = buildVersion;
		}

		[DataMember]
		public uint MajorVersion { get; set; }

		[DataMember]
		public uint MinorVersion { get; set; }

		[DataMember]
		public uint PatchVersion { get; set; }

		[DataMember]
		public uint BuildVersion { get; set; }

		public static VersionType CreateVersion(string sVersion)
		{
			VersionType result;
			string[] versions = sVersion.Split('.');
			if (versions.Length == 2)
			{
				result = new VersionType(uint.Parse(versions[0]), uint.Parse(versions[1]), 0);
			}
			else if (versions.Length == 3)
			{
				result = new VersionType(uint.Parse(versions[0]), uint.Parse(versions[1]), uint.Parse(versions[2]));
			}
			else if (versions.Length == 4)
			{
				result = new VersionType(uint.Parse(versions[0]), uint.Parse(versions[1]), uint.Parse(versions[2]), uint.Parse(versions[3]));
			}
			else
			{
				result = new VersionType();
			}
			return result;
		}

		public override string ToString()
		{
            // Always prints all four parts, so new VersionType(1, 2) prints 1.2.0.0.
            return string.Format("{0:0}.{1:0}.{2:0}.{3:0}", this.MajorVersion, this.MinorVersion, this.PatchVersion, this.BuildVersion);
        }

		#region IComparable Members

        /// <summary>
        /// Compares the current instance with another object of the same type.
        /// </summary>
        /// <param name="obj">An object to compare with this instance.</param>
        /// <returns>
        /// A 32-bit signed integer that indicates the relative order of the objects being compared.
        /// </returns>
        /// <exception cref="T:System.ArgumentException">Cannot compare two objects of this type.</exception>
		public int CompareTo(object obj)
		{
			if (obj is IVersionType)
			{
				VersionType tcv = obj as VersionType;
				int value = (int)(MajorVersion - tcv.MajorVersion);
				if (value == 0)
				{
					value = (int)(MinorVersion - tcv.MinorVersion);
				}
				if (value == 0)
				{
					value = (int)(PatchVersion - tcv.PatchVersion);
				}
				if (value == 0)
				{
					value = (int)(BuildVersion - tcv.BuildVersion);
				}

				return value;
			}
			else
			{
				// A null obj lands here as well, because the is test is false for null.
				throw new ArgumentException("Cannot compare two objects of this type.", "obj");
			}
		}

		#endregion
	}
}
