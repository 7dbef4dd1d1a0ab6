using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Interop;

using SYRIVO.Helper.WPF.DialogService.FrameworkDialogs.FolderBrowse;
using SYRIVO.Helper.WPF.DialogService.FrameworkDialogs.OpenFile;

namespace SYRIVO.Helper.WPF.DialogService
{
	/// <summary>
	/// The dialog service of the application: it opens windows for view models, message boxes and the Windows Forms file
	/// and folder dialogs. Register it with ServiceLocator.RegisterSingleton&lt;IDialogService, DialogServiceImplementation&gt;().
	/// </summary>
	public class DialogServiceImplementation : IDialogService
	{
		#region Fields

		private readonly List<FrameworkElement> _views = new List<FrameworkElement>();

		#endregion

		#region Properties

		/// <summary>
		/// Gets the registered views.
		/// </summary>
		public ReadOnlyCollection<FrameworkElement> Views
		{
			get { return new ReadOnlyCollection<FrameworkElement>(this._views); }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Registers a view, so that its DataContext can be named as owner view model.
		/// </summary>
		/// <param name="view">The registered view.</param>
		public void Register(FrameworkElement view)
		{
			this._views.Add(view);
		}

		/// <summary>
		/// Unregisters a view.
		/// </summary>
		/// <param name="view">The unregistered view.</param>
		public void Unregister(FrameworkElement view)
		{
			this._views.Remove(view);
		}

		/// <summary>
		/// Shows a dialog of the window type that the registered IWindowViewModelMappings maps the view model's type to.
		/// </summary>
		/// <param name="ownerViewModel">A ViewModel that represents the owner window of the dialog; null uses the current view.</param>
		/// <param name="viewModel">The ViewModel of the new dialog.</param>
		/// <returns>A nullable value of type bool that signifies how a window was closed by the user.</returns>
		public bool? ShowDialog(object ownerViewModel, object viewModel)
		{
			Type windowType = ServiceLocator.Resolve<IWindowViewModelMappings>().GetWindowTypeFromViewModelType(viewModel.GetType());
			return this.showDialog(ownerViewModel, viewModel, windowType);
		}

		/// <summary>
		/// Shows a dialog of the given window type.
		/// </summary>
		/// <typeparam name="T">The type of the window to open.</typeparam>
		/// <param name="ownerViewModel">A ViewModel that represents the owner window of the dialog; null uses the current view.</param>
		/// <param name="viewModel">The ViewModel of the new dialog.</param>
		/// <returns>A nullable value of type bool that signifies how a window was closed by the user.</returns>
		public bool? ShowDialog<T>(object ownerViewModel, object viewModel) where T : Window
		{
			return this.showDialog(ownerViewModel, viewModel, typeof(T));
		}

		/// <summary>
		/// Shows a message box.
		/// </summary>
		/// <param name="ownerViewModel">A ViewModel that represents the owner window of the message box; null uses the current view.</param>
		/// <param name="messageBoxText">A string that specifies the text to display.</param>
		/// <param name="caption">A string that specifies the title bar caption to display.</param>
		/// <param name="button">A MessageBoxButton value that specifies which button or buttons to display.</param>
		/// <param name="icon">A MessageBoxImage value that specifies the icon to display.</param>
		/// <returns>A MessageBoxResult value that specifies which message box button is clicked by the user.</returns>
		public MessageBoxResult ShowMessageBox(object ownerViewModel, string messageBoxText, string caption, MessageBoxButton button,
			MessageBoxImage icon)
		{
			Window owner = this.findOwnerWindow(ownerViewModel);
			if (owner == null)
			{
				return MessageBox.Show(messageBoxText, caption, button, icon);
			}

			return MessageBox.Show(owner, messageBoxText, caption, button, icon);
		}

		/// <summary>
		/// Shows the Windows Forms OpenFileDialog with the settings of the given view model and, when the user accepts,
		/// writes the chosen FileName and FileNames back to it.
		/// </summary>
		/// <param name="ownerViewModel">A ViewModel that represents the owner window of the dialog; null uses the current view.</param>
		/// <param name="openFileDialog">The interface of a open file dialog.</param>
		/// <returns>DialogResult.OK if successful; otherwise DialogResult.Cancel.</returns>
		public System.Windows.Forms.DialogResult ShowOpenFileDialog(object ownerViewModel, IOpenFileDialog openFileDialog)
		{
			using (System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog())
			{
				dialog.AddExtension = openFileDialog.AddExtension;
				dialog.CheckFileExists = openFileDialog.CheckFileExists;
				dialog.CheckPathExists = openFileDialog.CheckPathExists;
				dialog.DefaultExt = openFileDialog.DefaultExt;
				dialog.FileName = openFileDialog.FileName;
				dialog.Filter = openFileDialog.Filter;
				dialog.InitialDirectory = openFileDialog.InitialDirectory;
				dialog.Multiselect = openFileDialog.Multiselect;
				dialog.Title = openFileDialog.Title;

				System.Windows.Forms.DialogResult result = dialog.ShowDialog(this.findOwnerWin32Window(ownerViewModel));
				if (result == System.Windows.Forms.DialogResult.OK)
				{
					openFileDialog.FileName = dialog.FileName;
					openFileDialog.FileNames = dialog.FileNames;
				}

				return result;
			}
		}

		/// <summary>
		/// Shows the Windows Forms FolderBrowserDialog with the settings of the given view model and, when the user
		/// accepts, writes the chosen SelectedPath back to it.
		/// </summary>
		/// <param name="ownerViewModel">A ViewModel that represents the owner window of the dialog; null uses the current view.</param>
		/// <param name="folderBrowserDialog">The interface of a folder browser dialog.</param>
		/// <returns>The DialogResult.OK if successful; otherwise DialogResult.Cancel.</returns>
		public System.Windows.Forms.DialogResult ShowFolderBrowserDialog(object ownerViewModel, IFolderBrowserDialog folderBrowserDialog)
		{
			using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
			{
				dialog.Description = folderBrowserDialog.Description;
				dialog.SelectedPath = folderBrowserDialog.SelectedPath;
				dialog.ShowNewFolderButton = folderBrowserDialog.ShowNewFolderButton;

				System.Windows.Forms.DialogResult result = dialog.ShowDialog(this.findOwnerWin32Window(ownerViewModel));
				if (result == System.Windows.Forms.DialogResult.OK)
				{
					folderBrowserDialog.SelectedPath = dialog.SelectedPath;
				}

				return result;
			}
		}

		/// <summary>
		/// Creates the window, sets its owner and DataContext and shows it modally.
		/// </summary>
		private bool? showDialog(object ownerViewModel, object viewModel, Type windowType)
		{
			Window dialog = (Window)Activator.CreateInstance(windowType);
			dialog.Owner = this.findOwnerWindow(ownerViewModel);
			dialog.DataContext = viewModel;

			return dialog.ShowDialog();
		}

		/// <summary>
		/// Finds the window of the registered view or open window whose DataContext is the owner view model. A null owner
		/// view model stands for the current view: the active window, else the main window.
		/// </summary>
		private Window findOwnerWindow(object ownerViewModel)
		{
			if (Application.Current == null)
			{
				return null;
			}

			IEnumerable<Window> windows = Application.Current.Windows.OfType<Window>();
			if (ownerViewModel == null)
			{
				return windows.FirstOrDefault(window => window.IsActive) ?? Application.Current.MainWindow;
			}

			FrameworkElement view = this._views.FirstOrDefault(registered => ReferenceEquals(registered.DataContext, ownerViewModel))
				?? windows.FirstOrDefault(window => ReferenceEquals(window.DataContext, ownerViewModel));

			return view == null ? null : Window.GetWindow(view);
		}

		/// <summary>
		/// The owner window as Win32 window for the Windows Forms dialogs; null when there is none.
		/// </summary>
		private System.Windows.Forms.IWin32Window findOwnerWin32Window(object ownerViewModel)
		{
			Window owner = this.findOwnerWindow(ownerViewModel);
			return owner == null ? null : new Win32Window(new WindowInteropHelper(owner).Handle);
		}

		#endregion

		#region Nested Types

		/// <summary>
		/// Hands the handle of a WPF window to the Windows Forms dialogs.
		/// </summary>
		private class Win32Window : System.Windows.Forms.IWin32Window
		{
			public Win32Window(IntPtr handle)
			{
				this.Handle = handle;
			}

			public IntPtr Handle { get; private set; }
		}

		#endregion
	}
}
