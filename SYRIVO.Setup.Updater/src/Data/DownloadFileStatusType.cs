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

        /// <summary>
        /// The requested file is loading (the BITS job connects or transfers): same as <see cref="Downloading"/>.
        /// </summary>
        Loading = Downloading,

        /// <summary>
        /// The requested file waits for a connection (the BITS job is queued): same as <see cref="Queued"/>.
        /// </summary>
        WaitingForConnection = Queued,

        /// <summary>
        /// The download of the requested file is paused (the BITS job is suspended): same as <see cref="Suspended"/>.
        /// </summary>
        Paused = Suspended,

        /// <summary>
        /// The requested file is downloaded and taken over: same as <see cref="Downloaded"/>.
        /// </summary>
        Completed = Downloaded,
	};
}
