namespace SYRIVO.Setup.Updater.Helper.Common
{
    /// <summary>
    /// Texts the updater builds names and messages from.
    /// </summary>
    public static class StringResourcesType
    {
        /// <summary>
        /// Texts that refer to other objects.
        /// </summary>
        public static class References
        {
            /// <summary>
            /// Display name of a download job: {0} the download signature, {1} what is downloaded.
            /// </summary>
            public const string GUIDownload = "{0} Download {1}";
        }
    }
}
