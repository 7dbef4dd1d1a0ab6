/*
 * Adds a WPF Image to a command view model: constructors given an ImageSource wrap it in a new
 * Image control, and the Image setter raises a change notification so bindings see a replaced
 * image.
 */
namespace SYRIVO.Helper.WPF
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media;

	public class ImagedCommandViewModel : CommandViewModel
	{
		#region Construct

		public ImagedCommandViewModel(string displayName, ICommand command, ImageSource imageSource)
			: this(displayName, string.Empty, command, imageSource)
		{
		}

		/// <summary>
		/// Creates no Image, so Image stays null until it is set.
		/// </summary>
		public ImagedCommandViewModel(string displayName, ICommand command)
			: base(displayName, command)
		{
		}

		public ImagedCommandViewModel(string displayName, string description, ICommand command, ImageSource imageSource)
			: base(displayName, description, command)
		{
			this._image = new Image();
			this._image.Source = imageSource;
		}
		#endregion

		#region Fields

		private Image _image;
		#endregion

		#region Properties

		public Image Image
		{
			get
			{
				return this._image;
			}

			set
			{
				this._image = value;
				// The string must match the property name, or bindings are not updated.
				this.OnPropertyChanged("Image");
			}
		}

		#endregion
	}
}
