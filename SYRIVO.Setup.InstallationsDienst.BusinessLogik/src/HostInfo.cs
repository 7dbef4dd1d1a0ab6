namespace SYRIVO.Setup.InstallationsDienst.BusinessLogik
{
    /// <summary>
    /// Angaben zum Dienst, der diese Geschäftslogik ausführt.
    /// </summary>
    public static class HostInfo
    {
        /// <summary>
        /// Liefert den Namen dieses Namespaces; er benennt den Datenordner des Dienstes.
        /// </summary>
        /// <returns>"SYRIVO.Setup.InstallationsDienst.BusinessLogik"</returns>
        public static string GetThisNamespaceName()
        {
            return typeof(HostInfo).Namespace;
        }
    }
}
