/*
 * Code-behind for a reusable command button that exposes its label, description, command,
 * selection state and hover state as dependency properties, so XAML can bind and style them.
 * Because CanExecute is computed from Command rather than stored, the constructor watches the
 * Command dependency property and raises INotifyPropertyChanged for "CanExecute" whenever a new
 * command is assigned. Mouse enter and leave handlers copy or clear a CommandType so templates can
 * react to hovering. Dispose must be called to detach the value-changed watcher from the control.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using SYRIVO.Helper.WPF;
using SYRIVO.Setup.Updater.Data;
using SYRIVO.Setup.Updater.Model;
using SYRIVO.Setup.Updater.TrayApp.Images;
using CommandType = SYRIVO.Setup.Updater.TrayApp.Images.CommandType;

namespace SYRIVO.Setup.Updater.TrayApp
{
    /// <summary>
    /// Interaktionslogik für CommandControl.xaml
    /// </summary>
    public partial class CommandControl : UserControl, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Registered as a bubbling routed event under the name "Property", with an object-typed
        /// RoutedPropertyChangedEventHandler signature.
        /// </summary>
        public static readonly RoutedEvent CommmandPropertyChangedEvent = EventManager.
            RegisterRoutedEvent("Property",
                RoutingStrategy.Bubble,
                typeof(RoutedPropertyChangedEventHandler<Object>), typeof(CommandControl));

        public static readonly DependencyProperty DisplayNameProperty = DependencyProperty.Register(
            "DisplayName", typeof(string), typeof(CommandControl), new FrameworkPropertyMetadata());

        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register(
            "Description", typeof(string), typeof(CommandControl), new FrameworkPropertyMetadata());

        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            "Command", typeof(ICommand), typeof(CommandControl), new FrameworkPropertyMetadata());

        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            "IsSelected", typeof (bool), typeof (CommandControl), new FrameworkPropertyMetadata());

        /// <summary>
        /// Holds the CommandType the control reports while the pointer is over it; hypi_MouseEnter
        /// copies it into IsMouseOverCommandType.
        /// </summary>
        public static readonly DependencyProperty MouseOverCommandTypeProperty = DependencyProperty.Register(
            "MouseOverCommandType", typeof (CommandType), typeof (CommandControl), new FrameworkPropertyMetadata());

        /// <summary>
        /// Hover state that templates can trigger on: equals MouseOverCommandType while hovered and
        /// CommandType.None otherwise.
        /// </summary>
        public static readonly DependencyProperty IsMouseOverCommandTypeProperty = DependencyProperty.Register(
            "IsMouseOverCommandType", typeof (CommandType), typeof (CommandControl), new FrameworkPropertyMetadata());

        public CommandControl()
        {
            InitializeComponent();
            // CanExecute is a plain CLR property, so bindings to it are refreshed only by this
            // notification, raised each time the Command value is replaced.
            DependencyPropertyDescriptor.FromProperty(CommandProperty, typeof(CommandControl)).AddValueChanged(
                this, commandControl_ValueChanged);
        }

        void commandControl_ValueChanged(object sender, EventArgs e)
        {
            // Copying the delegate to a local means an unsubscribe between the null check and the
            // call cannot leave a null handler to invoke.
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new System.ComponentModel.PropertyChangedEventArgs("CanExecute"));
        }

        public string DisplayName
        {
            get { return (string)GetValue(DisplayNameProperty); }
            set { SetValue(DisplayNameProperty, value); }
        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public CommandType MouseOverCommandType
        {
            get { return (CommandType)GetValue(MouseOverCommandTypeProperty); }
            set { SetValue(MouseOverCommandTypeProperty, value); }
        }

        public CommandType IsMouseOverCommandType
        {
            get { return (CommandType)GetValue(IsMouseOverCommandTypeProperty); }
            set { SetValue(IsMouseOverCommandTypeProperty, value); }
        }

        public bool CanExecute
        {
            get 
            { 
                // A missing command counts as not executable; otherwise the command is asked with
                // a null parameter.
                return Command != null && Command.CanExecute(null); 
            }
        }

        /// <summary>
        /// On entry the configured type becomes the visible hover state; on leave it is reset to
        /// None, so after leaving the value never keeps the last type.
        /// </summary>
        private void hypi_MouseEnter(object sender, MouseEventArgs e)
        {
            IsMouseOverCommandType = MouseOverCommandType;
        }

        private void hypi_MouseLeave(object sender, MouseEventArgs e)
        {
            IsMouseOverCommandType = CommandType.None;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With disposing true, the handler added in the constructor is removed;
        /// DependencyPropertyDescriptor.AddValueChanged keeps a strong reference to the control, so
        /// skipping this keeps it alive. From the finalizer (false) nothing is done.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DependencyPropertyDescriptor property = DependencyPropertyDescriptor.FromProperty(CommandProperty,
                    typeof(CommandControl));
                if (property != null)
                {
                    property.RemoveValueChanged(this, commandControl_ValueChanged);
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~CommandControl()
        {
            Dispose(false);
        }
    }
}
