namespace SYRIVO.Helper.WPF
{
	using System.Windows.Input;

	/// <summary>
	/// A command with a display name and a description, e.g. an entry of a menu or a button of a view.
	/// </summary>
	public class CommandViewModel : ViewModelBase
	{
		#region Construct

		public CommandViewModel(string displayName, ICommand command)
			: this(displayName, string.Empty, command)
		{
		}

		public CommandViewModel(string displayName, string description, ICommand command)
		{
			this.DisplayName = displayName;
			this._description = description;
			this._command = command;
		}

		#endregion

		#region Fields

		private readonly ICommand _command;

		private readonly string _description;

		private bool _isSelected;

		#endregion

		#region Properties

		/// <summary>
		/// Gets the command that is executed.
		/// </summary>
		public ICommand Command
		{
			get
			{
				return this._command;
			}
		}

		/// <summary>
		/// Gets the description of the command.
		/// </summary>
		public string Description
		{
			get
			{
				return this._description;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the command is the selected one.
		/// </summary>
		public bool IsSelected
		{
			get
			{
				return this._isSelected;
			}

			set
			{
				this._isSelected = value;
				this.OnPropertyChanged("IsSelected");
			}
		}

		#endregion
	}
}
