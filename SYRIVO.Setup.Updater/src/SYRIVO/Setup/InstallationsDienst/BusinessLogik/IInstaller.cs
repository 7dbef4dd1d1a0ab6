using System.Xml.Serialization;

using SYRIVO.Helper.Common;
using SYRIVO.Setup.Helper.Msi;
using SYRIVO.Setup.Updater.Data;

namespace SYRIVO.Setup.InstallationsDienst.BusinessLogik
{
	/// <summary>
	/// Defines the behaiviour of an installer used by the installation serivces or server installer.
	/// </summary>
	public interface IInstaller
	{
		/// <summary>
		/// Installs the specified installation file.
		/// </summary>
		/// <param name="instFile">The installation file.</param>
		void Install(IInstFile instFile);

		/// <summary>
		/// Gets a value indicating whether this instance is busy.
		/// </summary>
		/// <value><c>true</c> if this instance is busy; otherwise, <c>false</c>.</value>
		bool IsBusy { get; }
	}
}
