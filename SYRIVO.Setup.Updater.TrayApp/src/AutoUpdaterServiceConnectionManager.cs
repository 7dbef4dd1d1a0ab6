namespace SYRIVO.Setup.Updater.TrayApp
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Runtime.Remoting;
    using System.ServiceModel;
    using SYRIVO.Helper.Common;
    using SYRIVO.Setup.Updater.Data;
    using SYRIVO.Setup.Updater.Interfaces;

    /// <summary>
    /// This class is the connection to the web service
    /// </summary>
    public class AutoUpdaterServiceConnectionManager : IDisposable
    {
        /// <summary>
        /// is busy?
        /// </summary>
        private volatile bool _isBusy;

        /// <summary>
        /// lock object
        /// </summary>
        private object _lock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoUpdaterServiceConnectionManager"/> class.
        /// </summary>
        public AutoUpdaterServiceConnectionManager()
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is busy.
        /// </summary>
        /// <value><c>true</c> if this instance is busy; otherwise, <c>false</c>.</value>
        public bool IsBusy
        {
            get 
            { 
                return _isBusy; 
            }
            
            set
            {
                _isBusy = value;
            }
        }

        /// <summary>
        /// Gets available updates for products to check.
        /// </summary>
        /// <param name="productsToCheck">The products to check.</param>
        /// <param name="consumerId">The customer id.</param>
        /// <exception cref="ArgumentNullException">products to check is null</exception>
        /// <returns>
        /// A collection of updates
        /// </returns>
        public UpdateCollection GetUpdates(ProductCollection productsToCheck, string consumerId)
        {
            UpdateCollection updates = null;
            SYRIVO.Helper.Diagnostics.LoggingManager.TraceStart<AutoUpdaterServiceConnectionManager>("GetUpdates");
            if (productsToCheck == null)
            {
                throw new ArgumentNullException("productsToCheck");
            }

            // An empty product list returns an empty collection without contacting the service,
            // taking the lock or setting IsBusy.
            if (productsToCheck.Count < 1)
            {
                return new UpdateCollection();
            }

            // The lock makes concurrent checks wait for each other instead of running in parallel.
            // IsBusy is volatile so other threads can poll it without taking the lock.
            lock (this._lock)
            {
                this.IsBusy = true;

                try
                {
                    SYRIVO.Helper.Diagnostics.LoggingManager.TraceInformation("Checking product versions...");
                    updates = CheckVersions(productsToCheck, consumerId);
                    SYRIVO.Helper.Diagnostics.LoggingManager.TraceInformation(() => string.Format("Updates: {0} {1} {2}.", Environment.NewLine, updates, Environment.NewLine));
                }
                catch (CommunicationException ex)
                {
                    // Only communication failures are logged here, and every exception still
                    // reaches the caller. IsBusy is reset in finally in all cases.
                    SYRIVO.Helper.Diagnostics.LoggingManager.TraceException(ex);
                    throw;
                }
                finally
                {
                    this.IsBusy = false;
                    SYRIVO.Helper.Diagnostics.LoggingManager.TraceStop<AutoUpdaterServiceConnectionManager>("GetUpdates");
                }
            }

            return updates;
        }

        /// <summary>
        /// Gets the upgrade codes.
        /// </summary>
        /// <param name="consumerId">The consumer id.</param>
        /// <returns>
        /// all upgradecodes known to database for the given consumer
        /// </returns>
        public static IEnumerable<Guid> GetUpgradeCodes(string consumerId)
        {
            // This static call neither takes the lock nor sets IsBusy, so it can run at the same
            // time as GetUpdates.
            IEnumerable<Guid> result = null;
            SYRIVO.Helper.Diagnostics.LoggingManager.TraceStart<AutoUpdaterServiceConnectionManager>("GetUpgradeCodes");
            try
            {
                string hashedConsumerId = string.Empty;
                try
                {
                    // If hashing fails, only a warning is logged and the request is sent with an
                    // empty consumer id.
                    hashedConsumerId = Security.EncryptString(consumerId);
                }
                catch (Exception ex)
                {
                    SYRIVO.Helper.Diagnostics.LoggingManager.TraceWarning("Error while hashing customer id: {0}.".FormatString(ex.Message));
                }

                // The endpoint name must match a client endpoint in the application configuration.
                // Disposing the factory closes the channel, so results must be read inside this
                // block.
                using (ChannelFactory<IBTUpdateCheckDienst> factory = new ChannelFactory<IBTUpdateCheckDienst>("WSHttpBinding_IBTUpdateCheckDienst"))
                {
                    IBTUpdateCheckDienst proxy = factory.CreateChannel();
                    GetUpgradeCodesRequest request = new GetUpgradeCodesRequest { CustomerID = new ComsumerId { AbschlussAgenturNummer = hashedConsumerId } };
                    // The response is copied into a new collection before the factory is disposed.
                    // A null UpgradeCodes makes the constructor throw ArgumentNullException, which
                    // is logged and rethrown below.
                    result = new ObservableCollection<Guid>(proxy.GetUpgradeCodes(request).UpgradeCodes);

                    System.Text.StringBuilder sb = new System.Text.StringBuilder("Upgrade codes:");
                    sb.AppendLine();
                    foreach (Guid code in result)
                    {
                        sb.AppendLine(code.ToString());
                    }

                    SYRIVO.Helper.Diagnostics.LoggingManager.TraceInformation(sb.ToString());
                }
            }
            catch (Exception ex)
            {
                // Every exception is logged and rethrown, so callers must handle service and
                // configuration errors themselves.
                SYRIVO.Helper.Diagnostics.LoggingManager.TraceException(ex);
                throw;
            }
            finally
            {
                SYRIVO.Helper.Diagnostics.LoggingManager.TraceStop<AutoUpdaterServiceConnectionManager>("GetUpgradeCodes");
            }

            return result;
        }

        private static UpdateCollection CheckVersions(ProductCollection products, string consumerId) 
        {
            string hashedConsumerId = string.Empty;            
            try
            {
                // Same rule as in GetUpgradeCodes: a hashing failure sends an empty consumer id
                // instead of failing the check.
                hashedConsumerId = Security.EncryptString(consumerId);
            }
            catch (Exception ex)
            {
                SYRIVO.Helper.Diagnostics.LoggingManager.TraceWarning("Error while hashing customer id: {0}.".FormatString(ex.Message));
            }

            UpdateCollection updates = null;
            using (ChannelFactory<IBTUpdateCheckDienst> factory = new ChannelFactory<IBTUpdateCheckDienst>("WSHttpBinding_IBTUpdateCheckDienst"))
            {
                IBTUpdateCheckDienst proxy = factory.CreateChannel();
                var req = new CheckVersionRequest { InstalledProducts = products, ConsumerId = new ComsumerId { AbschlussAgenturNummer = hashedConsumerId } };
                updates = proxy.CheckVersion(req).CheckedUpdates;
            }

            return updates;
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Trace.TraceInformation("AutoUpdaterServiceConnectionManager disposing");
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="AutoUpdaterServiceConnectionManager"/> class.
        /// </summary>
        ~AutoUpdaterServiceConnectionManager()
        {
            Dispose(false);
        }

        /// <summary>
        /// Dispose all managed resources.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> disposing.</param>
        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
