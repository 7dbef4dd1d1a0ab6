using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SYRIVO.Setup.Updater.Data
{
	/// <summary>
	/// Identifies the consumer (customer) asking the update service; the number is sent encrypted.
	/// </summary>
	[DataContract]
	public class ComsumerId
	{
		[DataMember]
		public string AbschlussAgenturNummer { get; set; }
	}

	/// <summary>
	/// Request of <see cref="Interfaces.IBTUpdateCheckDienst.CheckVersion"/>: the installed products.
	/// </summary>
	[DataContract]
	public class CheckVersionRequest
	{
		[DataMember]
		public ProductCollection InstalledProducts { get; set; }

		[DataMember]
		public ComsumerId ConsumerId { get; set; }
	}

	/// <summary>
	/// Response of <see cref="Interfaces.IBTUpdateCheckDienst.CheckVersion"/>: the updates found.
	/// </summary>
	[DataContract]
	public class CheckVersionResponse
	{
		[DataMember]
		public UpdateCollection CheckedUpdates { get; set; }
	}

	/// <summary>
	/// Request of <see cref="Interfaces.IBTUpdateCheckDienst.GetUpgradeCodes"/>.
	/// </summary>
	[DataContract]
	public class GetUpgradeCodesRequest
	{
		[DataMember]
		public ComsumerId CustomerID { get; set; }
	}

	/// <summary>
	/// Response of <see cref="Interfaces.IBTUpdateCheckDienst.GetUpgradeCodes"/>: the upgrade codes known for the consumer.
	/// </summary>
	[DataContract]
	public class GetUpgradeCodesResponse
	{
		[DataMember]
		public List<Guid> UpgradeCodes { get; set; }
	}
}
