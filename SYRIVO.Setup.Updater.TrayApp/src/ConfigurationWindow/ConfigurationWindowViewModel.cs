/*
 * Wraps a Configuration that is loaded when the view model is built and exposes its settings as
 * bindable properties that read and write straight through to it. OK saves the configuration and
 * closes the window passed as the command parameter. Cancel only closes it, so edits never reach
 * Save. The choices for the update-check time are built once by reflection over the members of
 * UpdateCheckTimeType, each paired with the display name from its attribute.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using SYRIVO.Helper.WPF;
using SYRIVO.Setup.Updater.Data;

namespace SYRIVO.Setup.Updater.TrayApp.ConfigurationWindow
{
    [global::System.Serializable()]
    public class ConfigurationWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Both commands are excluded from serialization of the view model.
        /// </summary>
        [NonSerialized] private readonly RelayCommand<Window> _okCommand;

        [NonSerialized] private readonly RelayCommand<Window> _cancelCommand;

        private readonly Configuration _configuration;

        private readonly ReadOnlyCollection<UpdateCheckTimeListItem>
            _updateCheckTimeListItems;

        public RelayCommand<Window> CancelCommand
        {
            get { return _cancelCommand; }
        }

        public RelayCommand<Window> OkCommand
        {
            get { return _okCommand; }
        }

        public ConfigurationWindowViewModel()
        {
            _configuration = new Configuration();
            _configuration.Load();

            // Built once per view model and exposed read-only through UpdateCheckItems.
            _updateCheckTimeListItems =
                new ReadOnlyCollection<UpdateCheckTimeListItem>(
                    createUpdateCheckTimeListItems());

            // Both commands can always execute; each needs the owning Window as its parameter so
            // it can close it.
            _okCommand = new RelayCommand<Window>(window => okPressed(window), window => true);
            _cancelCommand = new RelayCommand<Window>(window => cancelPressed(window), window => true);
        }

        private static IList<UpdateCheckTimeListItem> createUpdateCheckTimeListItems()
        {
            var resultCollection = new List<UpdateCheckTimeListItem>();
            // Enum members are public static fields, so this flag set returns only the members and
            // not the instance value field.
            FieldInfo[] fields = typeof (UpdateCheckTimeType).GetFields(BindingFlags.Static | BindingFlags.Public |
                                                                        BindingFlags.GetField);
            foreach (var info in fields)
            {
                var value = (UpdateCheckTimeType) info.GetValue(null);
                // Every member must carry EnumDisplayAttrribute, otherwise First throws
                // InvalidOperationException and the view model cannot be constructed.
                var item = new UpdateCheckTimeListItem(
                    (info.GetCustomAttributes(typeof (EnumDisplayAttrribute), true)
                         .Select(attrib => attrib)
                         .First()
                     as EnumDisplayAttrribute).DisplayName);
                item.Value = value;
                resultCollection.Add(item);
            }

            return resultCollection;
        }

        /// <summary>
        /// Re-raises a configuration property change under the same name so bindings on this view
        /// model refresh.
        /// </summary>
        private void Configuration_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
        }

        private void okPressed(Window senderWindow)
        {
            // Saving before closing is the only point where edits are persisted.
            _configuration.Save();
            senderWindow.Close();
        }

        private static void cancelPressed(Window senderWindow)
        {
            senderWindow.Close();
        }

        /// <summary>
        /// Like most setters here, this writes through without raising PropertyChanged.
        /// </summary>
        public bool AutomaticDownload
        {
            set { _configuration.AutomaticDownload = value; }
            get { return _configuration.AutomaticDownload; }
        }

        public bool AutomaticInstallation
        {
            set { _configuration.AutomaticInstallation = value; }
            get { return _configuration.AutomaticInstallation; }
        }

        public bool AutomaticCheck
        {
            set { _configuration.AutomaticCheck = value; }
            get { return _configuration.AutomaticCheck; }
        }

        public bool ProxySupportsRangeHeader
        {
            set { _configuration.ProxySupportsRangeHeader = value; }
            get { return _configuration.ProxySupportsRangeHeader; }
        }

        public bool NoConnectionErrorNotifier
        {
            set { _configuration.NoConnectionErrorNotifier = value; }
            get { return _configuration.NoConnectionErrorNotifier; }
        }

        public UpdateCheckTimeType UpdateCheckTime
        {
            set { _configuration.UpdateCheckTime = value; }
            get { return _configuration.UpdateCheckTime; }
        }

        public TimeSpan InstallationTime
        {
            set
            {
                _configuration.InstallationTime = value;
                // Unlike the plain pass-through setters, this one notifies bindings after a
                // change.
                OnPropertyChanged("InstallationTime");
            }
            get { return _configuration.InstallationTime; }
        }

        public int MaxRetries
        {
            set { _configuration.MaxRetries = value; }
            get { return _configuration.MaxRetries; }
        }

        public bool InstallationImmediately
        {
            set
            {
                _configuration.InstallationImmediately = value;
                // Raises a change notification so bindings that depend on this flag update when it
                // changes.
                OnPropertyChanged("InstallationImmediately");
            }
            get { return _configuration.InstallationImmediately; }
        }

        public ReadOnlyCollection<UpdateCheckTimeListItem> UpdateCheckItems
        {
            get { return _updateCheckTimeListItems; }
        }
    }
}
