/*
 * Code-behind for the error contacts view; it only loads its XAML.
 */
using System.Windows.Controls;
using SYRIVO.Helper.WPF;

namespace SYRIVO.Setup.Updater.TrayApp
{
    /// <summary>
    /// Interaktionslogik für ErrorContacts.xaml
    /// </summary>
    public partial class ErrorContacts
    {
        public ErrorContacts()
        {
            InitializeComponent();
        }
    }
}
