namespace SYRIVO.Setup.Helper.Common
{
    /// <summary>
    /// Constants shared by the updater's parts.
    /// </summary>
    public static class CommonConstants
    {
        /// <summary>
        /// Marks the BITS jobs of the patch download (job description and start of each display name),
        /// so the download manager finds its own jobs again.
        /// </summary>
        public const string PatchDownloadSignature = "SYRIVO.Setup.Updater.PatchDownload";
    }
}
