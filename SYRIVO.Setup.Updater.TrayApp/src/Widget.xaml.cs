/*
 * A user control whose look and behaviour come from dependency properties set by the hosting XAML:
 * an image, a name, a description, a command with its parameter, a selection flag and two
 * CommandType values. The Image getter falls back to a check image when none is set. The mouse
 * handlers copy MouseOverCommandType into IsMouseOverCommandType on enter and reset it to None on
 * leave. Bindings can watch that value to learn which command the pointer is over.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SYRIVO.Setup.Updater.TrayApp.Images;

namespace SYRIVO.Setup.Updater.TrayApp
{
    /// <summary>
    /// Interaction logic for Widget.xaml
    /// </summary>
    public partial class Widget : UserControl
    {

        /// <summary>
        /// Registered without a default, so the value starts as null; the fallback lives only in
        /// the CLR getter below.
        /// </summary>
        public static readonly DependencyProperty ImageProperty =
          DependencyProperty.Register("Image", typeof(Image), typeof(Widget), new FrameworkPropertyMetadata());

        public static readonly DependencyProperty DisplayNameProperty =
          DependencyProperty.Register("DisplayName", typeof(String), typeof(Widget), new FrameworkPropertyMetadata());

        public static readonly DependencyProperty DescriptionProperty =
         DependencyProperty.Register("Description", typeof(String), typeof(Widget), new FrameworkPropertyMetadata());


        public static readonly DependencyProperty CommandProperty =
         DependencyProperty.Register("Command", typeof(ICommand), typeof(Widget), new FrameworkPropertyMetadata());

        /// <summary>
        /// An explicit null default, which is the same value the other reference-typed properties
        /// get implicitly.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty =
              DependencyProperty.Register("CommandParameter", typeof(Object), typeof(Widget), new FrameworkPropertyMetadata((Object)null));


        public static readonly DependencyProperty IsSelectedProperty =
           DependencyProperty.Register("IsSelected", typeof(Boolean), typeof(Widget), new FrameworkPropertyMetadata());
            
        public static readonly DependencyProperty MouseOverCommandTypeProperty =
          DependencyProperty.Register("MouseOverCommandType", typeof(CommandType), typeof(Widget), new FrameworkPropertyMetadata());
        
        public static readonly DependencyProperty IsMouseOverCommandTypeProperty =
          DependencyProperty.Register("IsMouseOverCommandType", typeof(CommandType), typeof(Widget), new FrameworkPropertyMetadata());

        public Image Image
        {
            get
            {
                // Bindings and XAML go through GetValue directly, so only code that reads this CLR
                // property sees the fallback image.
                Image image = (Image)GetValue(ImageProperty);
                if (image == null)
                {
                    // The fallback Image is built anew on each read and is never stored, so two
                    // reads return different instances.
                    image = new Image() { Source = SYRIVO.Setup.Updater.TrayApp.Images.ImageFactory.Create(SYRIVO.Setup.Updater.TrayApp.Images.CommandType.Check) };

                }
                return image;
            }
            set
            {
                SetValue(ImageProperty, value);
            }
        }

        public String DisplayName
        {
            get
            {
                return (String)GetValue(DisplayNameProperty);
            }
            set
            {
                SetValue(DisplayNameProperty, value);
            }
        }


        public String Description
        {
            get
            {
                return (String)GetValue(DescriptionProperty);
            }
            set
            {
                SetValue(DescriptionProperty, value);
            }
        }

        public ICommand Command
        {
            get
            {
                return (ICommand)GetValue(CommandProperty);
            }
            set
            {
                SetValue(CommandProperty, value);
            }
        }
   

        /// <summary>
        /// Bindable and Category mark the property for designers, and NeverLocalize keeps it out of
        /// localization tools.
        /// </summary>
        [Bindable(true), Category("Action"), Localizability(LocalizationCategory.NeverLocalize)]
        public Object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        /// <summary>
        /// Gibt an das Widget selektiert ist
        /// </summary>
        public bool IsSelected
        {
            get
            {
                // The unboxing cast always succeeds, because the metadata's default for a Boolean
                // property is false, never null.
                return (bool)GetValue(IsSelectedProperty);
            }
            set
            {
                SetValue(IsSelectedProperty, value);
            }

        }

       

        public CommandType MouseOverCommandType
        {
            get
            {
                return (CommandType)GetValue(MouseOverCommandTypeProperty);
            }
            set
            {
                SetValue(MouseOverCommandTypeProperty, value);
            }

        }

       
        public CommandType IsMouseOverCommandType
        {
            get
            {
                return (CommandType)GetValue(IsMouseOverCommandTypeProperty);
            }
            set
            {
                SetValue(IsMouseOverCommandTypeProperty, value);
            }

        }

        public Widget()
        {
            InitializeComponent();
        }


        private void hypi_MouseEnter(object sender, MouseEventArgs e)
        {
            // On pointer entry the configured command type is published through
            // IsMouseOverCommandType; if MouseOverCommandType was never set, the enum's zero value
            // is published.
            this.IsMouseOverCommandType = this.MouseOverCommandType;
        }

        private void hypi_MouseLeave(object sender, MouseEventArgs e)
        {
            // On pointer exit the value is reset to None whatever it was before, so only the
            // widget under the pointer reports a command type.
            this.IsMouseOverCommandType = SYRIVO.Setup.Updater.TrayApp.Images.CommandType.None;
        }

       
    }
}
