using System.Collections.ObjectModel;
using System.Windows;

using SYRIVO.Helper.WPF.DialogService.FrameworkDialogs.FolderBrowse;
using SYRIVO.Helper.WPF.DialogService.FrameworkDialogs.OpenFile;

namespace SYRIVO.Helper.WPF.DialogService
{
	/// <summary>
	/// Interface responsible for abstracting ViewModels from Views. IDialogServiceContract is its contract class.
	/// </summary>
	public interface IDialogService
	{
		#region Properties

		/// <summary>
		/// Gets the registered views.
		/// </summary>
		ReadOnlyCollection<FrameworkElement> Views { get; }

		#endregion

		#region Methods

		/// <summary>
		/// Registers a view.
		/// </summary>
		/// <param name="view">The registered view.</param>
		void Register(FrameworkElement view);

		/// <summary>
		/// Unregisters a view.
		/// </summary>
		/// <param name="view">The unregistered view.</param>
		void Unregister(FrameworkElement view);

		/// <summary>
		/// Shows a dialog of the window type that IWindowViewModelMappings maps the view model to.
		/// </summary>
		/// <param name="ownerViewModel">A ViewModel that represents the owner window of the dialog; null uses the current view.</param>
		/// <param name="viewModel">The ViewModel of the new dialog.</param>
		/// <returns>A nullable value of type bool that signifies how a window was closed by the user.</returns>
		bool? ShowDialog(object ownerViewModel, object viewModel);

		/// <summary>
		/// Shows a dialog of the given window type.
		/// </summary>
		/// <typeparam name="T">The type of the window to open.</typeparam>
		/// <param name="ownerViewModel">A ViewModel that represents the owner window of the dialog; null uses the current view.</param>
		/// <param name="viewModel">The ViewModel of the new dialog.</param>
		/// <returns>A nullable value of type bool that signifies how a window was closed by the user.</returns>
		bool? ShowDialog<T>(object ownerViewModel, object viewModel) where T : Window;

		/// <summary>
		/// Shows a message box.
		/// </summary>
		/// <param name="ownerViewModel">A ViewModel that represents the owner window of the message box; null uses the current view.</param>
		/// <param name="messageBoxText">A string that specifies the text to display.</param>
		/// <param name="caption">A string that specifies the title bar caption to display.</param>
		/// <param name="button">A MessageBoxButton value that specifies which button or buttons to display.</param>
		/// <param name="icon">A MessageBoxImage value that specifies the icon to display.</param>
		/// <returns>A MessageBoxResult value that specifies which message box button is clicked by the user.</returns>
		MessageBoxResult ShowMessageBox(object ownerViewModel, string messageBoxText, string caption, MessageBoxButton button,
			MessageBoxImage icon);

		/// <summary>
		/// Shows the OpenFileDialog.
		/// </summary>
		/// <param name="ownerViewModel">A ViewModel that represents the owner window of the dialog; null uses the current view.</param>
		/// <param name="openFileDialog">The interface of a open file dialog.</param>
		/// <returns>DialogResult.OK if successful; otherwise DialogResult.Cancel.</returns>
		System.Windows.Forms.DialogResult ShowOpenFileDialog(object ownerViewModel, IOpenFileDialog openFileDialog);

		/// <summary>
		/// Shows the FolderBrowserDialog.
		/// </summary>
		/// <param name="ownerViewModel">A ViewModel that represents the owner window of the dialog; null uses the current view.</param>
		/// <param name="folderBrowserDialog">The interface of a folder browser dialog.</param>
		/// <returns>The DialogResult.OK if successful; otherwise DialogResult.Cancel.</returns>
		System.Windows.Forms.DialogResult ShowFolderBrowserDialog(object ownerViewModel, IFolderBrowserDialog folderBrowserDialog);

		#endregion
	}
}
