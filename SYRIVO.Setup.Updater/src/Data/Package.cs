using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

using SYRIVO.Setup.InstallationsDienst.Interfaces;
using SYRIVO.Setup.Updater.Interfaces;

namespace SYRIVO.Setup.Updater.Data
{
	/// <summary>
	/// An installed or installable package of a product: a product (major upgrade) or a patch.
	/// </summary>
	[Serializable]
	[DataContract]
	[KnownType(typeof(MajorUpgrade))]
	[KnownType(typeof(Patch))]
	public abstract class Package
	{
		/// <summary>
		/// Gets or sets the product code the package belongs to.
		/// </summary>
		[DataMember]
		public Guid ProductCode { get; set; }
	}

	/// <summary>
	/// An installed product code of a product (one per major upgrade).
	/// </summary>
	[Serializable]
	[DataContract]
	public class MajorUpgrade : Package
	{
		public override string ToString()
		{
			return string.Format("MajorUpgrade {0:B}", this.ProductCode);
		}
	}

	/// <summary>
	/// A patch (MSP or EXE) of a product: installed (PackageCode, ProductCode) or offered by the update service.
	/// </summary>
	[Serializable]
	[DataContract]
	public class Patch : Package, IPatch
	{
		private DownloadFile requestDownload;

		/// <summary>
		/// Gets or sets the id that downloads and installations of this patch are matched on.
		/// </summary>
		[DataMember]
		public Guid Id { get; set; }

		[DataMember]
		public Guid PackageCode { get; set; }

		[DataMember]
		public VersionType Version { get; set; }

		IVersionType IPatch.Version
		{
			get { return this.Version; }
		}

		/// <summary>
		/// Gets or sets the download of the patch file. Not a data member itself: it travels as
		/// <see cref="DownloadFileData"/> and is rebuilt through the DownloadFile constructor.
		/// </summary>
		public DownloadFile RequestDownload
		{
			get { return this.requestDownload; }
			set { this.requestDownload = value; }
		}

		[DataMember(Name = "RequestDownload")]
		private DownloadFileData RequestDownloadData
		{
			get { return DownloadFileData.From(this.requestDownload); }
			set { this.requestDownload = DownloadFileData.ToDownloadFile(value); }
		}

		[DataMember]
		public string Information { get; set; }

		[DataMember]
		public string DisplayName { get; set; }

		[DataMember]
		public string CommandLine { get; set; }

		/// <summary>
		/// Orders patches by version.
		/// </summary>
		public int CompareTo(object obj)
		{
			Patch other = obj as Patch;
			if (other == null)
			{
				throw new ArgumentException("Cannot compare two objects of this type.", "obj");
			}

			return (this.Version ?? new VersionType()).CompareTo(other.Version ?? new VersionType());
		}

		public override string ToString()
		{
			return string.Format("Patch {0} {1} {2:B}", this.DisplayName, this.Version, this.PackageCode);
		}
	}

	/// <summary>
	/// The packages (major upgrades and patches) of a product.
	/// </summary>
	[Serializable]
	[CollectionDataContract(ItemName = "Package")]
	public class PatchCollection : List<Package>
	{
		public override string ToString()
		{
			return string.Join(", ", this);
		}
	}

	/// <summary>
	/// The data of a <see cref="DownloadFile"/> as it travels: DownloadFile's own setters resolve
	/// hidden strings, so the receiving side builds it through its constructor.
	/// </summary>
	[Serializable]
	[DataContract(Name = "DownloadFile")]
	internal sealed class DownloadFileData
	{
		[DataMember]
		public Uri Url { get; set; }

		[DataMember]
		public int Priority { get; set; }

		[DataMember]
		public int Size { get; set; }

		[DataMember]
		public byte[] Hash { get; set; }

		public static DownloadFileData From(DownloadFile file)
		{
			return file == null ? null : new DownloadFileData { Url = file.Url, Priority = file.Priority, Size = file.Size, Hash = file.Hash };
		}

		public static DownloadFile ToDownloadFile(DownloadFileData data)
		{
			return data == null ? null : new DownloadFile(data.Url, data.Priority, data.Size, data.Hash);
		}
	}
}
