/*
 * Describes the answer to an executed service command. It echoes the command type and identifiers,
 * carries an MSI error code plus an installer-side error category and message, and writes itself
 * as XML into a given directory.
 */
using System;


using SYRIVO.Setup.Helper.Msi;

namespace SYRIVO.Setup.Updater.Data
{
	/// <summary>
	/// Values are fixed from 0 to 4; Unhandled is 0, so it is also what an unset ErrorType field
	/// holds.
	/// </summary>
	public enum ErrorType
	{
		Unhandled = 0,
		RebootRequired =1,
		InValidXmlFile = 2,
		DownloadFailure = 3,
		XmlFileNotVerified = 4,
	}

	public interface IServiceResponse
	{
		Guid PackageCode { get; }
		Guid Id { get; }
		/// <summary>
		/// Gets or sets the executed command.
		/// </summary>
		/// <value>The executed command.</value>
		CommandType ExecutedCommand { get; set; }
		/// <summary>
		/// Gets or sets the msi error code.
		/// </summary>
		/// <value>The msi error code.</value>
		MsiError MsiErrorCode { get; set; }
		ErrorType InstallerErrorType { get; set; }
		/// <summary>
		/// Gets or sets the message.
		/// </summary>
		/// <value>The message.</value>
		string Message { get; set; }
		/// <summary>
		/// Tos the XML.
		/// </summary>
		/// <param name="directoryPath">The directory path.</param>
		void ToXml(string directoryPath);
	}
}
