namespace SYRIVO.Setup.Updater.TrayApp
{
    using System;

    /// <summary>
    /// Event args class for the FileRemoved event of the <see cref="DownloadManager"/>.
    /// </summary>
    public class FileRemovedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FileRemovedEventArgs"/> class.
        /// </summary>
        /// <param name="removedFile">The removed file.</param>
        public FileRemovedEventArgs(DownloadFile removedFile)
        {
            RemovedFile = removedFile;
        }

        /// <summary>
        /// Gets the file the download manager dropped from its list.
        /// </summary>
        public DownloadFile RemovedFile { get; private set; }
    }
}
