using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SYRIVO.Setup.Updater.Data
{
	/// <summary>
	/// A product (one upgrade code) with its installed version and packages; in a
	/// <see cref="CheckedProductCollection"/> the packages are the patches to install.
	/// </summary>
	[Serializable]
	[DataContract]
	public class Product
	{
		public Product()
		{
			this.Packages = new PatchCollection();
		}

		[DataMember]
		public string DisplayName { get; set; }

		[DataMember]
		public Guid UpgradeCode { get; set; }

		[DataMember]
		public VersionType CurrentVersion { get; set; }

		[DataMember]
		public PatchCollection Packages { get; set; }

		public override string ToString()
		{
			return string.Format("{0} {1} ({2:B}): {3}", this.DisplayName, this.CurrentVersion, this.UpgradeCode, this.Packages);
		}
	}

	/// <summary>
	/// The installed products sent to the update service.
	/// </summary>
	[Serializable]
	[CollectionDataContract(ItemName = "Product")]
	public class ProductCollection : List<Product>
	{
		public override string ToString()
		{
			return string.Join(Environment.NewLine, this);
		}
	}

	/// <summary>
	/// The products the update service has checked, each with the patches it offers.
	/// </summary>
	[Serializable]
	[CollectionDataContract(ItemName = "Product")]
	public class CheckedProductCollection : List<Product>
	{
		public override string ToString()
		{
			return string.Join(Environment.NewLine, this);
		}
	}
}
