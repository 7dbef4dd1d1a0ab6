/*
 * Main window code-behind that only loads its XAML; the application assigns its data context at
 * startup.
 */
using System.Windows;
using System.Windows.Controls;
using SYRIVO.Setup.Updater.TrayApp;
using SYRIVO.Helper.WPF;

namespace DownloadManager
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
