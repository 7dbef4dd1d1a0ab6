namespace SYRIVO.Setup.Updater.TrayApp
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    ///   A class which wraps the Time behavior. Snooze the alert for preconfigured time, or disable alerts.
    /// </summary>
    public class Alert : IDisposable
    {
        #region Fields

        /// <summary>
        ///     Event is raised, if AlertTime is reached.
        /// </summary>
        private EventHandler _alertRaised;

        /// <summary>
        /// The alert time
        /// </summary>
        private DateTime? _alertTime;

        /// <summary>
        /// The timer
        /// </summary>
        private Timer _timer;

        /// <summary>
        /// The snooze interval in minutes
        /// </summary>
        private int _snoozeIntervalInMinutes;
        #endregion Fields

        #region Constructors

        /// <summary>
        ///   Initializes a new instance of the <see cref="Alert" /> class.
        /// </summary>
        public Alert()
            : this(null, 5, true)
        {
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="Alert" /> class.
        /// </summary>
        /// <param name = "timeForAlert">A value indicating the time for the alert.</param>
        public Alert(DateTime? timeForAlert)
            : this(timeForAlert, 5, true)
        {
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="Alert" /> class.
        /// </summary>
        /// <param name = "timeForAlert">A value indicating the time for the alert.</param>
        /// <param name = "minutesToSnooze">A value indicating the interval to snooze.</param>
        public Alert(DateTime? timeForAlert, int minutesToSnooze)
            : this(timeForAlert, minutesToSnooze, true)
        {
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="Alert" /> class.
        /// </summary>
        /// <param name = "timeForAlert">A value indicating the time for the alert.</param>
        /// <param name = "minutesToSnooze">A value indicating the interval to snooze.</param>
        /// <param name = "enable">if set to <c>true</c> alert is enabled.</param>
        public Alert(DateTime? timeForAlert, int minutesToSnooze, bool enable)
        {
            // All shorter constructors end here, with a snooze interval of 5 minutes and the alert
            // enabled unless stated. A null time is accepted, and such an alert never fires.
            AlertTime = timeForAlert;
            SnoozeInterval = minutesToSnooze;
            // The timer only polls every 10 seconds and does not fire exactly at AlertTime. An
            // alert can come up to 10 seconds late, and a new AlertTime takes effect on the next
            // tick without restarting the timer.
            Timer = new Timer { Interval = 10000, Enabled = enable };
            Timer.Tick += Timer_Tick;
        }
        #endregion Constructors

        #region Events

        /// <summary>
        ///     Event is raised, when the alert's time expires.
        /// </summary>
        public event EventHandler AlertRaised
        {
            add
            {
                // Subscribing does not lock. The new delegate is stored only if no other thread
                // changed the field since it was read, and otherwise the combine is retried with
                // the newer value.
                EventHandler handler = _alertRaised;
                EventHandler initialHandler;
                do
                {
                    initialHandler = handler;
                    var newHandler = (EventHandler)Delegate.Combine(initialHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _alertRaised, newHandler, initialHandler);
                }
                while (handler != initialHandler);
            }
            remove
            {
                // Same retry loop as for add. Removing a handler that was never added leaves the
                // list unchanged.
                EventHandler handler = _alertRaised;
                EventHandler initialHandler;
                do
                {
                    initialHandler = handler;
                    var newHandler = (EventHandler)Delegate.Remove(initialHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _alertRaised, newHandler, initialHandler);
                }
                while (handler != initialHandler);
            }
        }
        #endregion Events

        #region Properties

        /// <summary>
        ///   Gets or sets the alert time.
        /// </summary>
        /// <value>The alert time.</value>
        public DateTime? AlertTime
        {
            get
            {
                return _alertTime;
            }
            set
            {
                _alertTime = value;
            }
        }

        /// <summary>
        /// Gets or sets the timer.
        /// </summary>
        /// <value>The timer.</value>
        private Timer Timer
        {
            get
            {
                return _timer;
            }
            set
            {
                _timer = value;
            }
        }

        /// <summary>
        ///   Gets or sets the time interval, to snooze.
        /// </summary>
        /// <value>The time interval to snooze in minutes.</value>
        public int SnoozeInterval
        {
            get
            {
                return _snoozeIntervalInMinutes;
            }
            set
            {
                _snoozeIntervalInMinutes = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the alert is on.
        /// </summary>
        /// <value><c>true</c> if this instance is alert on; otherwise, <c>false</c>.</value>
        public bool IsAlertOn
        {
            get
            {
                // Switching the alert off stops the timer but keeps AlertTime. Switching it back
                // on after that time has passed fires on the next tick.
                return Timer.Enabled;
            }

            set
            {
                Timer.Enabled = value;
            }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        ///   Snoozes this instance for the snooze interval from now.
        /// </summary>
        public void Snooze()
        {
            // The snooze runs from now, not from the previous alert time. For example,
            // SnoozeInterval 5 at 14:00 sets 14:05. The timer is re-enabled because a raised alert
            // has switched it off.
            AlertTime = DateTime.Now.AddMinutes(SnoozeInterval);
            Timer.Enabled = true;
        }

        /// <summary>
        ///   Raises the <see cref="AlertRaised" /> event.
        /// </summary>
        /// <param name="e">Event parameters.</param>
        protected virtual void OnAlertRaised(EventArgs e)
        {
            if (_alertRaised != null)
            {
                _alertRaised(this, e);
            }
        }

        /// <summary>
        ///   Ticks the event for the timer.
        /// </summary>
        /// <param name="sender">Timer.</param>
        /// <param name="e">event args.</param>
        private void Timer_Tick(object sender, EventArgs e)
        {
            // If AlertTime is null, the lifted comparison is false. The timer then keeps ticking
            // without ever raising the event.
            if (AlertTime <= DateTime.Now)
            {
                // The timer is switched off before handlers run, so each AlertTime fires once,
                // even while a handler shows a modal dialog that keeps pumping messages. Only
                // Snooze or IsAlertOn arms it again.
                Timer.Enabled = false;
                OnAlertRaised(new EventArgs());
            }
        }

        /// <summary>
        ///   Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            System.Diagnostics.Trace.TraceInformation("Alert disposing");
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///   Finalizes an instance of the <see cref="Alert" /> class.
        /// </summary>
        ~Alert()
        {
            // The finalizer passes false, so the timer is only stopped and released by an explicit
            // Dispose.
            Dispose(false);
        }

        /// <summary>
        /// Dispose object after garbage collection.
        /// </summary>
        /// <param name="disposing">If set to <c>true</c>, dispose all managed resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // After Dispose the timer is null, so a second Dispose does nothing. IsAlertOn and
                // Snooze then throw NullReferenceException.
                if (Timer != null)
                {
                    Timer.Stop();
                    Timer.Dispose();
                    Timer = null;
                }
            }
        }
        #endregion Methods
    }
}
