using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace SYRIVO.Setup.Updater.TrayApp
{
    /// <summary>
    /// The pop-up above the tray icon. Notify shows it at the lower right of the work area, fades
    /// it in over OpeningMilliseconds and hides it StayOpenMilliseconds later; a new Notify starts
    /// the time again.
    /// </summary>
    public partial class UpdateNotifier : Window
    {
        private readonly DispatcherTimer _stayOpenTimer = new DispatcherTimer();

        public UpdateNotifier()
        {
            InitializeComponent();
            _stayOpenTimer.Tick += stayOpenTimer_Tick;
        }

        public int OpeningMilliseconds { get; set; }

        public int StayOpenMilliseconds { get; set; }

        public void Notify()
        {
            Rect workArea = SystemParameters.WorkArea;
            Left = workArea.Right - Width;
            Top = workArea.Bottom - Height;
            Show();
            BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(OpeningMilliseconds)));
            _stayOpenTimer.Stop();
            _stayOpenTimer.Interval = TimeSpan.FromMilliseconds(OpeningMilliseconds + StayOpenMilliseconds);
            _stayOpenTimer.Start();
        }

        private void stayOpenTimer_Tick(object sender, EventArgs e)
        {
            _stayOpenTimer.Stop();
            Hide();
        }
    }
}
