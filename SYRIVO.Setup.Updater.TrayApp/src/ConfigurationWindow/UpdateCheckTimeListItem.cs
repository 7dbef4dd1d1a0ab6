/*
 * Pairs one UpdateCheckTimeType value with the text shown for it. The display name is fixed at
 * construction, and a change to Value raises change notification.
 */
using System;
using SYRIVO.Helper.WPF;
using SYRIVO.Setup.Updater.Data;

namespace SYRIVO.Setup.Updater.TrayApp.ConfigurationWindow
{
    public class UpdateCheckTimeListItem : ViewModelBase
    {
        private UpdateCheckTimeType _value;

        public UpdateCheckTimeListItem(string displayName)
        {
            // A null display name is rejected before anything is assigned.
            if (displayName == null)
            {
                throw new ArgumentNullException("_displayName");
            }
            DisplayName = displayName;
        }

        public UpdateCheckTimeType Value
        {
            set
            {
                _value = value;
                OnPropertyChanged("Value");
            }
            get { return _value; }
        }
    }
}
