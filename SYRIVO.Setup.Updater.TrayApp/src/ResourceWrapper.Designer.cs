namespace SYRIVO.Setup.Updater.TrayApp {
    internal sealed class ResourceWrapper {
        
        private static Strings applicationStrings = new Strings();
        
        public Strings ApplicationStrings {
            get {
                return applicationStrings;
            }
        }
        public ResourceWrapper() {
        }
    }
}
