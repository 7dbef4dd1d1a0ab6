namespace SYRIVO.Setup.Updater.Admin
{
    /// <summary>
    /// The command words the admin tool takes as its first argument.
    /// </summary>
    public static class Commands
    {
        public const string START_BITS = "START_BITS";
        public const string START_INSTALLATIONSDIENST = "START_INSTALLATIONSDIENST";
        public const string REPAIR_BITS = "REPAIR_BITS";
    }
}
