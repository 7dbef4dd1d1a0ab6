using System.Windows.Controls;
using SYRIVO.Helper.WPF;

namespace SYRIVO.Setup.Updater.TrayApp
{
    /// <summary>
    /// Interaktionslogik für ErrorDetails.xaml
    /// </summary>
    public partial class ErrorDetails
    {
        /// <summary>
        /// Code-behind only loads the XAML; it holds no logic.
        /// </summary>
        public ErrorDetails()
        {
            InitializeComponent();
        }
    }
}
