namespace SYRIVO.Setup.Updater.TrayApp {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SYRIVO.Setup.Updater.TrayApp.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Bei der Aktualisierung ist ein Fehler aufgetreten ähnelt.
        /// </summary>
        public static string ERROR_TEXT {
            get {
                return ResourceManager.GetString("ERROR_TEXT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Abbrechen ähnelt.
        /// </summary>
        public static string INSTALLATIONINPROGRESS_CANCEL {
            get {
                return ResourceManager.GetString("INSTALLATIONINPROGRESS_CANCEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Software-Aktualisierung ähnelt.
        /// </summary>
        public static string MAINWINDOW_HEADER_CASTLE_TEXT {
            get {
                return ResourceManager.GetString("MAINWINDOW_HEADER_CASTLE_TEXT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Nach Aktualisierungen suchen ähnelt.
        /// </summary>
        public static string MAINWINDOW_MENU_CHECK {
            get {
                return ResourceManager.GetString("MAINWINDOW_MENU_CHECK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Aktualisierungen herunterladen ähnelt.
        /// </summary>
        public static string MAINWINDOW_MENU_DOWNLOAD {
            get {
                return ResourceManager.GetString("MAINWINDOW_MENU_DOWNLOAD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Aktualisierungen installieren ähnelt.
        /// </summary>
        public static string MAINWINDOW_MENU_INSTALL {
            get {
                return ResourceManager.GetString("MAINWINDOW_MENU_INSTALL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die EVRIDEX AutoUpdater ähnelt.
        /// </summary>
        public static string MAINWINDOW_TITLE {
            get {
                return ResourceManager.GetString("MAINWINDOW_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Es sind keine neuen Aktualisierungen vorhanden ähnelt.
        /// </summary>
        public static string NOUPDATES_TEXT {
            get {
                return ResourceManager.GetString("NOUPDATES_TEXT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die EVRIDEX AutoUpdater ähnelt.
        /// </summary>
        public static string UPDATENOTIFIER_DEFAULT {
            get {
                return ResourceManager.GetString("UPDATENOTIFIER_DEFAULT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Bei der Aktualisierung ist ein Fehler aufgetreten ähnelt.
        /// </summary>
        public static string UPDATENOTIFIER_ERROR_OCCURED {
            get {
                return ResourceManager.GetString("UPDATENOTIFIER_ERROR_OCCURED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Wählen Sie "Details" für mehr Informationen ähnelt.
        /// </summary>
        public static string UPDATENOTIFIER_PROGRESSMESSAGE_ERROR {
            get {
                return ResourceManager.GetString("UPDATENOTIFIER_PROGRESSMESSAGE_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Aktualisierungen werden installiert... ähnelt.
        /// </summary>
        public static string UPDATENOTIFIER_PROGRESSMESSAGE_INSTALLATIONINPROGRESS {
            get {
                return ResourceManager.GetString("UPDATENOTIFIER_PROGRESSMESSAGE_INSTALLATIONINPROGRESS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Ein Neustart ist erforderlich ähnelt.
        /// </summary>
        public static string UPDATENOTIFIER_REBOOT_REQUIRED {
            get {
                return ResourceManager.GetString("UPDATENOTIFIER_REBOOT_REQUIRED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Die Aktualisierungen wurden erfolgreich installiert ähnelt.
        /// </summary>
        public static string UPDATENOTIFIER_SUCCESS {
            get {
                return ResourceManager.GetString("UPDATENOTIFIER_SUCCESS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Neue Aktualisierungen sind verfügbar ähnelt.
        /// </summary>
        public static string UPDATENOTIFIER_UPDATES_AVAILABLE {
            get {
                return ResourceManager.GetString("UPDATENOTIFIER_UPDATES_AVAILABLE", resourceCulture);
            }
        }
    }
}
