using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using SharpBits.Base;

namespace SYRIVO.Setup.Updater.Data
{
	/// <summary>
	/// An installed bundle (<see cref="BundleToInstall"/>) and the installations of its descendants
	/// (newer bundles): these are downloaded and installed.
	/// </summary>
	[Serializable]
	public class BundleInstallation
	{
		public BundleInstallation()
		{
			this.Descendants = new BundleInstallationCollection();
		}

		public BundleInstallation(Bundle bundle)
			: this()
		{
			this.Id = bundle.Id;
			this.BundleToInstall = bundle;
			if (bundle.Descendants != null)
			{
				this.Descendants.AddRange(bundle.Descendants.Select(descendant => new BundleInstallation(descendant)));
			}
		}

		/// <summary>
		/// Gets or sets the id that the download of the bundle is matched on.
		/// </summary>
		public Guid Id { get; set; }

		public Bundle BundleToInstall { get; set; }

		/// <summary>
		/// Gets or sets the path of the downloaded setup file.
		/// </summary>
		public string LocalFilePath { get; set; }

		public BundleInstallationCollection Descendants { get; set; }
	}

	[Serializable]
	public class BundleInstallationCollection : List<BundleInstallation>
	{
		public BundleInstallationCollection()
		{
		}

		/// <summary>
		/// Creates the installations of the bundles the update service offers (none for null).
		/// </summary>
		public BundleInstallationCollection(BundleCollection bundles)
		{
			if (bundles != null)
			{
				this.AddRange(bundles.Select(bundle => new BundleInstallation(bundle)));
			}
		}

		/// <summary>
		/// Determines whether any bundle is offered a full setup as descendant.
		/// </summary>
		public bool IsThereAnyFullUpgrade()
		{
			return this.SelectMany(bundle => bundle.Descendants).Any(descendant => descendant.BundleToInstall.Type == BundleType.Full);
		}

		/// <summary>
		/// Removes the descendants that a newer full setup of the same bundle replaces.
		/// </summary>
		public void RemoveUnwantedDescendants()
		{
			foreach (BundleInstallation bundle in this)
			{
				BundleInstallation newestFull = bundle.Descendants
					.Where(descendant => descendant.BundleToInstall.Type == BundleType.Full)
					.OrderByDescending(descendant => descendant.BundleToInstall.Version ?? new VersionType())
					.FirstOrDefault();
				if (newestFull != null)
				{
					VersionType fullVersion = newestFull.BundleToInstall.Version ?? new VersionType();
					bundle.Descendants.RemoveAll(descendant => (descendant.BundleToInstall.Version ?? new VersionType()).CompareTo(fullVersion) < 0);
				}
			}
		}
	}

	/// <summary>
	/// A product and the installations of the patches the update service offers for it.
	/// </summary>
	[Serializable]
	public class ProductInstallation
	{
		public ProductInstallation()
		{
			this.PatchInstallations = new List<PatchInstallation>();
		}

		/// <summary>
		/// Creates the installations of the product's patches, oldest version first.
		/// </summary>
		public ProductInstallation(Product product)
			: this()
		{
			this.ProductToUpdate = product;
			if (product.Packages != null)
			{
				this.PatchInstallations.AddRange(product.Packages.OfType<Patch>().OrderBy(patch => patch).Select(patch => new PatchInstallation(patch)));
			}
		}

		public Product ProductToUpdate { get; set; }

		public List<PatchInstallation> PatchInstallations { get; set; }
	}

	[Serializable]
	public class ProductInstallationCollection : List<ProductInstallation>
	{
		public ProductInstallationCollection()
		{
		}

		public ProductInstallationCollection(CheckedProductCollection products)
		{
			this.AddRange(products.Select(product => new ProductInstallation(product)));
		}
	}

	/// <summary>
	/// The installation of one patch: its download and its state.
	/// </summary>
	[Serializable]
	public class PatchInstallation
	{
		public PatchInstallation()
		{
		}

		public PatchInstallation(Patch patch)
		{
			this.Id = patch.Id;
			this.ProductCodeToUpdate = patch.ProductCode;
			this.PatchToInstall = patch;
			this.IsOnlyMsp = string.Equals(Path.GetExtension(this.FileName), Strings.MSP_EXTENSION, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Gets or sets the id that the download of the patch is matched on (the patch's id).
		/// </summary>
		public Guid Id { get; set; }

		public Guid ProductCodeToUpdate { get; set; }

		/// <summary>
		/// Gets or sets whether the patch file is an MSP (else a setup EXE).
		/// </summary>
		public bool IsOnlyMsp { get; set; }

		public bool IsCritical { get; set; }

		public bool PreLicStage { get; set; }

		public Patch PatchToInstall { get; set; }

		/// <summary>
		/// Gets or sets the state of the patch's download job.
		/// </summary>
		public JobState State { get; set; }

		/// <summary>
		/// Gets the file name of the patch's download.
		/// </summary>
		public string FileName
		{
			get
			{
				if (this.PatchToInstall == null || this.PatchToInstall.RequestDownload == null || this.PatchToInstall.RequestDownload.Url == null)
				{
					return null;
				}

				return Path.GetFileName(this.PatchToInstall.RequestDownload.Url.LocalPath);
			}
		}

		/// <summary>
		/// Gets or sets the path of the downloaded patch file.
		/// </summary>
		public string LocalFilePath { get; set; }
	}
}
