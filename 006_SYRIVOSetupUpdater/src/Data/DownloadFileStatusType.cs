namespace SYRIVO.Setup.Updater.Data
{
	/// <summary>
	/// Defines the different status a download callback may return
	/// </summary>
	public enum DownloadFileStatusType
	{
		/// <summary>
		/// The requested file was not downloaded
		/// </summary>
		Error,

		/// <summary>
		/// The requested file was successfully downloaded
		/// </summary>
		Downloaded,

		/// <summary>
		/// The requested file is in pending status
		/// </summary>
		Downloading,

		/// <summary>
		/// Unexpected behaivour occured, file was possibly downloaded
		/// </summary>
		Warning,

		/// <summary>
		/// The requested file is scheduled for download.
		/// </summary>
		Queued,

        /// <summary>
        /// Indicates that the downloader was stopped due to no connection to the server.
        /// </summary>
        Suspended,
	};
}
