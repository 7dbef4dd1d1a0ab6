/*
 * Code-behind for the navigation control; it only loads its XAML.
 */
using System.Windows.Automation;
using System.Windows.Controls;
using SYRIVO.Helper.WPF;

namespace SYRIVO.Setup.Updater.TrayApp
{
    /// <summary>
    /// Interaktionslogik für NavigationControl.xaml
    /// </summary>
    public partial class NavigationControl : System.Windows.Controls.UserControl
    {
        public NavigationControl()
        {
            InitializeComponent();
        }
    }
}
