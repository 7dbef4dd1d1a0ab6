/*
 * Holds one row of support contacts as up to three location and phone number pairs, each settable
 * and raising PropertyChanged with its own property name so a bound list row updates when any
 * field changes. A slot that is never assigned stays null, which is how a row with fewer than
 * three contacts is expressed.
 */
using SYRIVO.Helper.WPF;

namespace SYRIVO.Setup.Updater.TrayApp
{
    public class ErrorContactViewModel:ViewModelBase
    {
        private string _standort1;
        private string _standort2;
        private string _standort3;
        private string _telefonnummer1;
        private string _telefonnummer2;
        private string _telefonnummer3;

        /// <summary>
        /// Each setter raises the notification unconditionally, even when the same value is
        /// assigned again.
        /// </summary>
        public string Telefonnummer2
        {
            get { return _telefonnummer2; }
            set
            {
                _telefonnummer2 = value;
                OnPropertyChanged("Telefonnummer2");
            }
        }

        public string Telefonnummer3
        {
            get { return _telefonnummer3; }
            set
            {
                _telefonnummer3 = value;
                OnPropertyChanged("Telefonnummer3");
            }
        }

        public string Telefonnummer1
        {
            get { return _telefonnummer1; }
            set
            {
                _telefonnummer1 = value;
                OnPropertyChanged("Telefonnummer1");
            }
        }

        public string Standort1
        {
            get { return _standort1; }
            set
            {
                _standort1 = value;
                OnPropertyChanged("Standort1");
            }
        }

        public string Standort2
        {
            get { return _standort2; }
            set
            {
                _standort2 = value;
                OnPropertyChanged("Standort2");
            }
        }

        public string Standort3
        {
            get { return _standort3; }
            set
            {
                _standort3 = value;
                OnPropertyChanged("Standort3");
            }
        }
    }
}
