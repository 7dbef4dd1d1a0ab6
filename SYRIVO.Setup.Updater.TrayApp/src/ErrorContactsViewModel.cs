/*
 * Supplies the error contacts dialog with a fixed table of support locations and phone numbers and
 * an OK command. The table is built once in the constructor as an observable collection of rows,
 * each holding up to three contacts. The OK command receives the dialog window as its parameter
 * and closes it with a positive result.
 */
using System.Collections.ObjectModel;
using System.Windows;
using SYRIVO.Helper.WPF;

namespace SYRIVO.Setup.Updater.TrayApp
{
    public class ErrorContactsViewModel : ViewModelBase
    {
        private ViewController _viewController;
        private readonly RelayCommand<Window> _okCommand;
        private ObservableCollection<ErrorContactViewModel> _errorContacts;

        public ErrorContactsViewModel(ViewController viewController)
        {
            _viewController = viewController;

            // The command parameter is the window to close, passed in from the view; the
            // can-execute predicate returns true, so the button is always enabled.
            _okCommand = new RelayCommand<Window>(window=>okPressed(window), (window) => true);
            _errorContacts = new ObservableCollection<ErrorContactViewModel>();
            // Six rows of three slots give room for eighteen contacts; the last row fills only
            // two, leaving its third slot null.
            ErrorContacts.Add(new ErrorContactViewModel { Standort1 = "Berlin", Telefonnummer1 = "0000 555–001", Standort2 = "Hamburg", Telefonnummer2 = "0000 555–002", Standort3 = "Münster", Telefonnummer3 = "0000 555–003" });
            ErrorContacts.Add(new ErrorContactViewModel { Standort1 = "Dortmund", Telefonnummer1 = "0000 555–004", Standort2 = "Hannover", Telefonnummer2 = "0000 555–005", Standort3= "Nürnberg", Telefonnummer3 = "0000 555–006" });
            ErrorContacts.Add(new ErrorContactViewModel { Standort1 = "Dresden", Telefonnummer1 = "0000 555–007", Standort2 = "Köln", Telefonnummer2 = "0000 555–008", Standort3 = "Regensburg", Telefonnummer3 = "0000 555–009" });
            ErrorContacts.Add(new ErrorContactViewModel { Standort1 = "Düsseldorf", Telefonnummer1 = "0000 555–010", Standort2 = "Leipzig", Telefonnummer2 = "0000 555–011", Standort3 = "Schwerin", Telefonnummer3 = "0000 555–012" });
            ErrorContacts.Add(new ErrorContactViewModel { Standort1 = "Erfurt", Telefonnummer1 = "0000 555–013", Standort2 = "Mannheim", Telefonnummer2 = "0000 555–014", Standort3 = "Stuttgart", Telefonnummer3 = "0000 555–015" });
            ErrorContacts.Add(new ErrorContactViewModel { Standort1 = "Frankfurt", Telefonnummer1 = "0000 555–016", Standort2 = "München", Telefonnummer2 = "0000 555–017" });
        }

        public RelayCommand<Window> OkCommand
        {
            get
            {
                return _okCommand;
            }
        }

        /// <summary>
        /// Setting DialogResult is only allowed on a window opened with ShowDialog; on another
        /// window WPF throws InvalidOperationException, and a null parameter fails on first access.
        /// </summary>
        private static void okPressed(Window senderWindow)
        {
            senderWindow.DialogResult = true;
            senderWindow.Close();
        }

        public ObservableCollection<ErrorContactViewModel> ErrorContacts
        {
            get { return _errorContacts; }
        }
    }
}
