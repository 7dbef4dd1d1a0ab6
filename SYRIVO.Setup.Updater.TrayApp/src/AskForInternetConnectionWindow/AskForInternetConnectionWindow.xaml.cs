using System.Windows;

namespace SYRIVO.Setup.Updater.TrayApp.AskForInternetConnectionWindow
{
    /// <summary>
    /// Asks on a first start (no configuration yet) whether updates may be downloaded
    /// automatically; its view model saves the answer on OK.
    /// </summary>
    public partial class AskForInternetConnectionWindow : Window
    {
        public AskForInternetConnectionWindow()
        {
            InitializeComponent();
        }
    }
}
