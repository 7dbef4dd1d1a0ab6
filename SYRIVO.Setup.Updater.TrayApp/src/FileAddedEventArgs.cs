namespace SYRIVO.Setup.Updater.TrayApp
{
    using System;

    /// <summary>
    /// Event args class for the FileAdded event of the <see cref="DownloadManager"/>.
    /// </summary>
    public class FileAddedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FileAddedEventArgs"/> class.
        /// </summary>
        /// <param name="addedFile">The added file.</param>
        public FileAddedEventArgs(DownloadFile addedFile)
        {
            AddedFile = addedFile;
        }

        /// <summary>
        /// Gets the file the download manager took into its list.
        /// </summary>
        public DownloadFile AddedFile { get; private set; }
    }
}
