/*
 * Distinguishes a full bundle from an upgrade bundle, both marked for data-contract serialization.
 */
using SYRIVO.Helper.Common;
using System.Runtime.Serialization;

namespace SYRIVO.Setup.Updater.Data
{
	[DataContract]
	public enum BundleType
	{
		[EnumMember]
		Full,
		[EnumMember]
		Upgrade
	}
}
