using System;
using System.Net.NetworkInformation;

namespace SYRIVO.Setup.Helper.Network
{
    /// <summary>
    /// Watches the network connection and reports when the machine goes on- or offline.
    /// </summary>
    public class ConnectivityChecker : IDisposable
    {
        #region Events (2)

        /// <summary>
        /// Raised when a network connection becomes available.
        /// </summary>
        public event EventHandler InternetConnected;

        /// <summary>
        /// Raised when the last network connection is lost.
        /// </summary>
        public event EventHandler InternetDisconnected;

        #endregion Events 

        #region Constructors (1)

        /// <summary>
        /// Creates a new <see cref="ConnectivityChecker"/> that listens to network availability changes.
        /// </summary>
        public ConnectivityChecker()
        {
            NetworkChange.NetworkAvailabilityChanged += networkAvailabilityChanged;
        }

        #endregion Constructors 

        #region Methods (3)

        /// <summary>
        /// Determines whether a network connection is available.
        /// </summary>
        /// <returns>true, when any network interface other than loopback is up</returns>
        public static bool IsConnectedToInternet()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        private void networkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            EventHandler handler = e.IsAvailable ? InternetConnected : InternetDisconnected;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Stops listening to network availability changes.
        /// </summary>
        public void Dispose()
        {
            NetworkChange.NetworkAvailabilityChanged -= networkAvailabilityChanged;
            GC.SuppressFinalize(this);
        }

        #endregion Methods 
    }
}
