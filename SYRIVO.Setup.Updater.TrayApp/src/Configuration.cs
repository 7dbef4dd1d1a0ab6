namespace SYRIVO.Setup.Updater.TrayApp
{
    using System;
    using System.ComponentModel;
    using System.Xml;
    using System.Xml.Serialization;
    using SYRIVO.Setup.Updater.Data;

    /// <summary>
    ///   Defines the configuration of the autoupdater setup.
    /// </summary>
    [Serializable]
    public class Configuration : PersistedModelBase, IDisposable
    {
        /// <summary>
        /// if true, then the download should be start automatically a ftifter the download the installation should start also
        /// </summary>
        private bool _automaticInstallation;

        /// <summary>
        /// if true, then the connection error message is disabled
        /// </summary>
        private bool _noConnectionErrorNotifier;

        /// <summary>
        /// if true then the app will exit after the installation
        /// </summary>
        private bool _exitAfterInstallation;

        /// <summary>
        /// configuration value about the update check time type.
        /// </summary>
        private UpdateCheckTimeType _updateCheckTime = UpdateCheckTimeType.OnceAday;

        /// <summary>
        /// The time defines a duration which has to pass between the download finish event and starting the installation.
        /// The format is the xsd duration format: http://www.w3.org/TR/xmlschema-2/#duration
        /// </summary>
        private TimeSpan _installationTime = TimeSpan.FromMinutes(10);

        /// <summary>
        /// if true then the app will download immediately the programm files
        /// </summary>
        private bool _automaticDownload = true;

        /// <summary>
        /// if true then the app will check automatically for updates in the given intervals
        /// </summary>
        private bool _automaticCheck = true;

        /// <summary>
        /// if true then the app starts the installation immediately
        /// </summary>
        private bool _installationImmediately = true;

        /// <summary>
        /// max number of download retries
        /// </summary>
        private int _maxRetries = 15;

        /// <summary>
        /// if false then the app will not try to download in chunks
        /// </summary>
        private bool _proxySupportsRangeHeader = true;

        /// <summary>
        /// the higher up location id for update check 
        /// </summary>
        private string _consumerId = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="Configuration" /> class.
        /// </summary>
        public Configuration()
        {
        }

        /// <summary>
        /// if true then the app starts the installation immediately
        /// </summary>
        public bool InstallationImmediately
        {
            // Every setter stores the value and then raises PropertyChanged with the property name
            // as a literal string. That string must be renamed with the property. Values are never
            // checked, and assigning the same value still notifies.
            get
            {
                return _installationImmediately;
            }

            set
            {
                _installationImmediately = value;
                OnPropertyChanged("InstallationImmediately");
            }
        }

        /// <summary>
        /// Gets or sets the consumer id.
        /// </summary>
        /// <value>The consumer id.</value>
        public string ConsumerId
        {
            get
            {
                return _consumerId;
            }

            set
            {
                _consumerId = value;
                OnPropertyChanged("ConsumerId");
            }
        }

        /// <summary>
        /// Gets or sets the installation time as xml duration type.
        /// </summary>
        /// <value>The installation time.</value>
        /// <remarks>
        /// The installation time defines a duration which has to pass between the download finish event and starting the installation.
        /// The format is the xsd duration format: http://www.w3.org/TR/xmlschema-2/#duration
        /// </remarks>
        [XmlIgnore]
        public TimeSpan InstallationTime
        {
            get
            {
                return _installationTime;
            }

            // Only InstallationTime is notified here. XmlInstallationTime reads the same field but
            // never raises a change of its own.
            set
            {
                _installationTime = value;
                OnPropertyChanged("InstallationTime");
            }
        }

        /// <summary>
        /// Gets or sets the installation time as xml duration type.
        /// </summary>
        /// <value>The installation time.</value>
        /// <remarks>
        /// The installation time defines a duration which has to pass between the download finish event and starting the installation.
        /// The format is the xsd duration format: http://www.w3.org/TR/xmlschema-2/#duration
        /// </remarks>
        [DefaultValue("PT10M")]
        public string XmlInstallationTime
        {
            // This is the serialized form of InstallationTime, as an xsd duration. For example, 10
            // minutes is written as "PT10M" and 90 minutes as "PT1H30M".
            get
            {
                return XmlConvert.ToString(_installationTime);
            }

            set
            {
                // Loading bypasses PropertyChanged. A string that is not a valid xsd duration
                // makes XmlConvert throw FormatException.
                _installationTime = XmlConvert.ToTimeSpan(value);
            }
        }

        /// <summary>
        /// configuration value about the update check time type.
        /// </summary>
        public UpdateCheckTimeType UpdateCheckTime
        {
            get
            {
                return _updateCheckTime;
            }

            set
            {
                _updateCheckTime = value;
                OnPropertyChanged("UpdateCheckTime");
            }
        }

        /// <summary>
        /// if true then the app will exit after the installation
        /// </summary>
        public bool ExitAfterInstallation
        {
            get
            {
                return _exitAfterInstallation;
            }

            set
            {
                _exitAfterInstallation = value;
                OnPropertyChanged("ExitAfterInstallation");
            }
        }
        
        /// <summary>
        /// if true then the app will download immediately the programm files
        /// </summary>
        public bool AutomaticDownload
        {
            get
            {
                return _automaticDownload;
            }

            set
            {
                _automaticDownload = value;
                OnPropertyChanged("AutomaticDownload");
            }
        }

        /// <summary>
        /// if false then the app will not try to download in chunks
        /// </summary>
        public bool ProxySupportsRangeHeader
        {
            get
            {
                return _proxySupportsRangeHeader;
            }

            set
            {
                _proxySupportsRangeHeader = value;
                OnPropertyChanged("ProxySupportsRangeHeader");
            }
        }

        /// <summary>
        /// if true then the app will check automatically for updates in the given intervals
        /// </summary>
        public bool AutomaticCheck
        {
            get
            {
                return _automaticCheck;
            }

            set
            {
                _automaticCheck = value;
                OnPropertyChanged("AutomaticCheck");
            }
        }

        /// <summary>
        /// if true then the connection error message is disabled
        /// </summary>
        public bool NoConnectionErrorNotifier
        {
            get
            {
                return _noConnectionErrorNotifier;
            }

            set
            {
                _noConnectionErrorNotifier = value;
                OnPropertyChanged("NoConnectionErrorNotifier");
            }
        }

        /// <summary>
        /// Gets or sets max number of download retries
        /// </summary>
        public int MaxRetries
        {
            get
            {
                return _maxRetries;
            }

            // No range is enforced, so zero or negative retry counts are stored as given.
            set
            {
                _maxRetries = value;
                OnPropertyChanged("MaxRetries");
            }
        }

        /// <summary>
        /// Gets or sets a value whether the downloaded files should be installed automatically. 
        /// </summary>
        public bool AutomaticInstallation
        {
            get
            {
                return _automaticInstallation;
            }

            set
            {
                _automaticInstallation = value;
                OnPropertyChanged("AutomaticInstallation");
            }
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="Configuration" /> class.
        /// </summary>
        ~Configuration()
        {
            // Dispose(false) does nothing, so settings are saved only when Dispose is called
            // explicitly, never by the finalizer.
            Dispose(false);
        }
        
        /// <summary>
        /// Dispose model
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        ///   Destructs managed resources, when disposing is true.
        /// </summary>
        /// <param name="disposing">If set to <c>true</c>, dispose all managed resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                System.Diagnostics.Trace.TraceInformation("Disposing Configuration...");
                // Disposing writes the settings through Save. There is no disposed flag, so every
                // call to Dispose saves again.
                Save();
            }
        }
    }
}
