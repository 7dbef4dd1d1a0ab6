/*
 * The window builds its view model in the constructor, which loads the configuration immediately.
 * ResourceWrapper gives bindings one shared Strings instance. The text-input filter lets through
 * only text that parses as an integer from 0 to 3599.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace SYRIVO.Setup.Updater.TrayApp.ConfigurationWindow
{
    public sealed class ResourceWrapper
    {
        /// <summary>
        /// Static, so every ResourceWrapper returns the same Strings object.
        /// </summary>
        private static Updater.Configuration.Strings applicationStrings = new Updater.Configuration.Strings();

        public Updater.Configuration.Strings ApplicationStrings
        {
            get { return applicationStrings; }
        }
    }

    public partial class ConfigurationWindow : Window
    {
        public ConfigurationWindow()
        {
            InitializeComponent();
            DataContext = new ConfigurationWindowViewModel();
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // Text that is not a number, such as "a" or "-", makes Convert throw, and the
                // catch below rejects that input.
                Int32 value = Convert.ToInt32(e.Text);
                if (value < 0)
                {
                    e.Handled = true;
                }
                if (value >= 3600)
                {
                    e.Handled = true;
                }
            }
            catch
            {
                e.Handled = true;
            }
        }
    }
}
