namespace SYRIVO.Setup.Updater.Data
{
	/// <summary>
    /// Defines the status of the installation for a patch.
	/// </summary>
	public enum PatchInstallationStatusType
	{
        /// <summary>
        /// Installing the product was not possible.
        /// </summary>
        Error,

        /// <summary>
        /// The related updates were already downloaded.
        /// </summary>
		Downloaded,
        
        /// <summary>
        /// The installation was done.
        /// </summary>
		Installed,
        
        /// <summary>
        /// The updates are downloading.
        /// </summary>
		Downloading,

        /// <summary>
        /// Installing the product was not possible but further installations jobs can be tried.
        /// </summary>
        Warning,
	};
}
