/*
 * Lets the user pick a time of day from a combo box and exposes Intervall and Time as dependency
 * properties. The list is filled once in the constructor, stepping through each hour in minutes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SYRIVO.Setup.Updater.TrayApp
{
    public partial class TimeCombo : UserControl
    {
        /// <summary>
        /// The validation callback accepts only 0 to 60; the default int value is 0.
        /// </summary>
        public static readonly DependencyProperty IntervallProperty =
            DependencyProperty.Register("Intervall", typeof (int), typeof (TimeCombo),
                                        new FrameworkPropertyMetadata(), IntervallValidateValue);

        public static readonly DependencyProperty TimeProperty = DependencyProperty.Register("Time", typeof (TimeSpan),
                                                                                            typeof (TimeCombo),
                                                                                            new FrameworkPropertyMetadata
                                                                                                (
                                                                                                ));

        public TimeCombo()
        {
            InitializeComponent();

            initComboBox();

            Loaded += TimeCombo_Loaded;
        }

        private void TimeCombo_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void initComboBox()
        {
            // Fills only an empty box, so a second call adds no duplicate entries.
            if (cbTime.Items.Count < 1)
            {
                cbTime.Items.Clear();

                for (uint h = 0; h < 24; h++)
                {
                    // The step is at least 15, so the loop ends even when Intervall is 0. Example:
                    // Intervall 0 gives steps of 15 and 96 entries; 20 gives 0, 20 and 40, 72
                    // entries; 60 gives 24 entries.
                    for (int min = 0; min < 60; min += Math.Max(Intervall, 15))
                    {
                        // The hour counter is unsigned and is cast because TimeSpan takes int.
                        TimeSpan ts = new TimeSpan((int) h, min, 0);
                        cbTime.Items.Add(ts);
                    }
                }
            }
        }

        public int Intervall
        {
            set { SetValue(IntervallProperty, value); }
            get { return (int) GetValue(IntervallProperty); }
        }

        public TimeSpan Time
        {
            set { SetValue(TimeProperty, value); }
            get { return (TimeSpan) GetValue(TimeProperty); }
        }

        /// <summary>
        /// Runs for every value set on Intervall and rejects anything below 0 or above 60.
        /// </summary>
        private static bool IntervallValidateValue(object value)
        {
            int interval = (int) value;
            return interval >= 0 && interval <= 60;
        }
    }
}
