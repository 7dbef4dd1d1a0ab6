using System.Windows;
using SYRIVO.Helper.WPF;

namespace SYRIVO.Setup.Updater.TrayApp
{
    /// <summary>
    /// The last error's message, with an OK command that closes the dialog and one that opens the
    /// support contacts.
    /// </summary>
    public class ErrorDetailsViewModel : ViewModelBase
    {
        private ViewController _viewController;
        private readonly RelayCommand<Window> _okCommand;
        private readonly RelayCommand _contactsCommand;

        public ErrorDetailsViewModel(ViewController viewController)
        {
            _viewController = viewController;
            _okCommand = new RelayCommand<Window>(window => okPressed(window), window => true);
            _contactsCommand = new RelayCommand(param => _viewController.OpenErrorContactsWindow());
        }

        public string Message
        {
            get { return _viewController.Controller.UpdateStatus.Message; }
        }

        public RelayCommand<Window> OkCommand
        {
            get { return _okCommand; }
        }

        public RelayCommand ContactsCommand
        {
            get { return _contactsCommand; }
        }

        /// <summary>
        /// The command parameter must be the dialog window, opened with ShowDialog.
        /// </summary>
        private static void okPressed(Window senderWindow)
        {
            senderWindow.DialogResult = true;
            senderWindow.Close();
        }
    }
}
