using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SYRIVO.Setup.Updater.Data
{
	/// <summary>
	/// A bundle (setup of several products). Offered by the update service for an installed bundle,
	/// whose <see cref="Descendants"/> are the newer bundles to install.
	/// </summary>
	[Serializable]
	[DataContract]
	public class Bundle
	{
		private DownloadFile download;

		public Bundle()
		{
			this.Descendants = new BundleCollection();
		}

		[DataMember]
		public Guid Id { get; set; }

		[DataMember]
		public string DisplayName { get; set; }

		[DataMember]
		public VersionType Version { get; set; }

		/// <summary>
		/// Gets or sets whether the bundle is a full setup or an upgrade.
		/// </summary>
		[DataMember]
		public BundleType Type { get; set; }

		/// <summary>
		/// Gets or sets the download of the bundle's setup file (travels as <see cref="DownloadFileData"/>).
		/// </summary>
		public DownloadFile Download
		{
			get { return this.download; }
			set { this.download = value; }
		}

		[DataMember(Name = "Download")]
		private DownloadFileData DownloadData
		{
			get { return DownloadFileData.From(this.download); }
			set { this.download = DownloadFileData.ToDownloadFile(value); }
		}

		[DataMember]
		public BundleCollection Descendants { get; set; }

		public override string ToString()
		{
			return string.Format("{0} {1} ({2}): [{3}]", this.DisplayName, this.Version, this.Type, this.Descendants);
		}
	}

	[Serializable]
	[CollectionDataContract(ItemName = "Bundle")]
	public class BundleCollection : List<Bundle>
	{
		public override string ToString()
		{
			return string.Join(", ", this);
		}
	}
}
