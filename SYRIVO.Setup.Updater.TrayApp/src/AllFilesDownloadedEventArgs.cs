namespace SYRIVO.Setup.Updater.TrayApp
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Event agrs class for all downloaded files event.
    /// </summary>
    public class AllFilesDownloadedEventArgs : EventArgs
    {
        /// <summary>
        /// The downloaded files
        /// </summary>
        private IList<DownloadFile> _downloadedFiles;

        /// <summary>
        /// Initializes a new instance of the <see cref="AllFilesDownloadedEventArgs"/> class.
        /// </summary>
        /// <param name="downloadedFiles">The downloaded files.</param>
        public AllFilesDownloadedEventArgs(IList<DownloadFile> downloadedFiles)
        {
            // The list is kept as passed, not copied. Later changes by the sender are seen by
            // handlers, and null is returned unchanged.
            _downloadedFiles = downloadedFiles;
        }

        /// <summary>
        /// Gets the downloaded files.
        /// </summary>
        /// <value>The downloaded files.</value>
        public IList<DownloadFile> DownloadedFiles
        {
            get { return _downloadedFiles; }
        }
    }
}
