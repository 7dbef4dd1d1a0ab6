using System.Collections.ObjectModel;
using System.Windows;

using SYRIVO.Helper.WPF.DialogService.FrameworkDialogs.FolderBrowse;
using SYRIVO.Helper.WPF.DialogService.FrameworkDialogs.OpenFile;

namespace SYRIVO.Helper.WPF.DialogService
{
	/// <summary>
	/// This abstract class represents a dialog service for this application.
	/// </summary>
	internal abstract class IDialogServiceContract : IDialogService
	{
		#region Properties

		/// <summary>
		/// This is a read-only list of all views that have currently been constructed for the application.
		/// </summary>
		public ReadOnlyCollection<FrameworkElement> Views { get { return null; } }

		#endregion

		#region Methods

		/// <summary>
		/// Registers a view in the DialogService to be shown by viewModels.
		/// </summary>
		/// <param name="view">The view to be registered.</param>
		public void Register(FrameworkElement view)
		{
		}

		/// <summary>
		/// Unregisters a view in the DialogService.
		/// </summary>
		/// <param name="view">The view to be unregistered.</param>
		public void Unregister(FrameworkElement view)
		{
		}

		/// <summary>
		/// Opens a dialog box from within the specified view model.
		/// </summary>
		/// <param name="ownerViewModel">The owner view model instance; pass 'null' to use the current view instead.</param>
		/// <param name="viewModel">The view model instance.</param>
		/// <returns>A value indicating whether or not the dialog box was accepted.</returns>
		public bool? ShowDialog(object ownerViewModel, object viewModel)
		{
			// This body always answers null, so a caller gets neither acceptance nor refusal and
			// must treat null as "no answer".
			return null;
		}

		/// <summary>
		/// Opens a dialog box of the specified type from within the specified view model.
		/// </summary>
		/// <typeparam name="T">The type of the dialog box to open.</typeparam>
		/// <param name="ownerViewModel">The owner view model instance; pass 'null' to use the current view instead.</param>
		/// <param name="viewModel">The view model instance.</param>
		/// <returns>A value indicating whether or not the dialog box was accepted.</returns>
		public bool? ShowDialog<T>(object ownerViewModel, object viewModel) where T : Window
		{
			// The result is null whatever window type T names, the same as in the untyped
			// overload.
			return null;
		}

		/// <summary>
		/// Displays a message box that has a message and that returns a result.
		/// </summary>
		/// <param name="ownerViewModel">The owner view model instance; pass 'null' to use the current view instead.</param>
		/// <param name="messageBoxText">A string that specifies the text to display.</param>
		/// <param name="caption">A string that specifies the title bar caption to display.</param>
		/// <param name="button">A MessageBoxButton value that specifies which button or buttons to display.</param>
		/// <param name="icon">A MessageBoxImage value that specifies the icon to display.</param>
		/// <returns>A MessageBoxResult value that specifies which message box button is clicked by the user.</returns>
		public MessageBoxResult ShowMessageBox(object ownerViewModel, string messageBoxText, string caption, MessageBoxButton button,
			MessageBoxImage icon)
		{
			// This always returns None, a value that no button click produces, so callers can tell
			// it apart from a real choice.
			return MessageBoxResult.None;
		}

		/// <summary>
		/// Displays a dialog window for selecting files.
		/// </summary>
		/// <param name="ownerViewModel">The owner view model instance; pass 'null' to use the current view instead.</param>
		/// <param name="openFileDialog">A 'IOpenFileDialog' object that represents the dialog box to be displayed.</param>
		public System.Windows.Forms.DialogResult ShowOpenFileDialog(object ownerViewModel, IOpenFileDialog openFileDialog)
		{
			// This always returns DialogResult.None. The dialog object is neither read nor
			// written, so FileName and FileNames keep whatever they held before the call.
			return System.Windows.Forms.DialogResult.None;
		}

		/// <summary>
		/// Prompts the user to select a folder.
		/// </summary>
		/// <param name="ownerViewModel">The owner view model instance; pass 'null' to use the current view instead.</param>
		/// <param name="folderBrowserDialog">The dialog to show.</param>
		public System.Windows.Forms.DialogResult ShowFolderBrowserDialog(object ownerViewModel, IFolderBrowserDialog folderBrowserDialog)
		{
			// This always returns DialogResult.None, and SelectedPath on the given dialog is left
			// as it was.
			return System.Windows.Forms.DialogResult.None;
		}

		#endregion
	}
}
