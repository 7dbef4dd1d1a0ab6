namespace SYRIVO.Helper.WPF
{
	using System;
	using System.Windows.Input;

	/// <summary>
	/// A command that relays its functionality to other objects by invoking delegates. CanExecute is true when no
	/// can-execute delegate is given.
	/// </summary>
	public class RelayCommand : ICommand
	{
		#region Construct

		/// <summary>
		/// Creates a new command that can always execute.
		/// </summary>
		/// <param name="execute">The execution logic.</param>
		public RelayCommand(Action<object> execute)
			: this(execute, null)
		{
		}

		/// <summary>
		/// Creates a new command.
		/// </summary>
		/// <param name="execute">The execution logic.</param>
		/// <param name="canExecute">The execution status logic.</param>
		public RelayCommand(Action<object> execute, Predicate<object> canExecute)
		{
			if (execute == null)
			{
				throw new ArgumentNullException("execute");
			}

			this._execute = execute;
			this._canExecute = canExecute;
		}

		#endregion

		#region Fields

		private readonly Action<object> _execute;

		private readonly Predicate<object> _canExecute;

		#endregion

		#region Events

		/// <summary>
		/// Raised when WPF asks the commands to check again whether they can execute.
		/// </summary>
		public event EventHandler CanExecuteChanged
		{
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}

		#endregion

		#region Methods

		public bool CanExecute(object parameter)
		{
			return this._canExecute == null || this._canExecute(parameter);
		}

		public void Execute(object parameter)
		{
			this._execute(parameter);
		}

		#endregion
	}

	/// <summary>
	/// A command with a parameter of type T that relays its functionality to other objects by invoking delegates.
	/// CanExecute is true when no can-execute delegate is given.
	/// </summary>
	/// <typeparam name="T">The type of the command parameter.</typeparam>
	public class RelayCommand<T> : ICommand
	{
		#region Construct

		/// <summary>
		/// Creates a new command that can always execute.
		/// </summary>
		/// <param name="execute">The execution logic.</param>
		public RelayCommand(Action<T> execute)
			: this(execute, null)
		{
		}

		/// <summary>
		/// Creates a new command.
		/// </summary>
		/// <param name="execute">The execution logic.</param>
		/// <param name="canExecute">The execution status logic.</param>
		public RelayCommand(Action<T> execute, Predicate<T> canExecute)
		{
			if (execute == null)
			{
				throw new ArgumentNullException("execute");
			}

			this._execute = execute;
			this._canExecute = canExecute;
		}

		#endregion

		#region Fields

		private readonly Action<T> _execute;

		private readonly Predicate<T> _canExecute;

		#endregion

		#region Events

		/// <summary>
		/// Raised when WPF asks the commands to check again whether they can execute.
		/// </summary>
		public event EventHandler CanExecuteChanged
		{
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// The parameter must be a T (or null); another type throws InvalidCastException.
		/// </summary>
		public bool CanExecute(object parameter)
		{
			return this._canExecute == null || this._canExecute((T)parameter);
		}

		/// <summary>
		/// The parameter must be a T (or null); another type throws InvalidCastException.
		/// </summary>
		public void Execute(object parameter)
		{
			this._execute((T)parameter);
		}

		#endregion
	}
}
