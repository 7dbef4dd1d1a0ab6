namespace SYRIVO.Helper.WPF.DialogService.FrameworkDialogs
{
	/// <summary>
	/// This abstract class is the base abstraction for any file-based dialogs (whether for opening a file or saving to a file).
	/// </summary>
	public abstract class FileDialogViewModel : IFileDialog
	{
		#region Construct

		/// <summary>
		/// Every string starts empty rather than null, and the three checks start enabled. The base
		/// constructor runs before a derived constructor body, so derived dialogs override these
		/// defaults there.
		/// </summary>
		public FileDialogViewModel()
		{
			this.AddExtension = true;
			this.CheckFileExists = true;
			this.CheckPathExists = true;
			this.DefaultExt = string.Empty;
			this.FileName = string.Empty;
			// FileNames starts as a one-element array holding an empty string, so its Length is 1
			// even before any selection. Test the entry, not the count.
			this.FileNames = new[] { string.Empty };
			this.Filter = string.Empty;
			this.InitialDirectory = string.Empty;
			this.Title = string.Empty;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets a value indicating whether the dialog box automatically adds an extension to a file name if the user omits an extension.
		/// </summary>
		public bool AddExtension { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the dialog box displays a warning if the user specifies a file name that does not exist.        
		/// </summary>
		public bool CheckFileExists { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the dialog box displays a warning if the user specifies a path that does not exist.
		/// </summary>
		public bool CheckPathExists { get; set; }

		/// <summary>
		/// Gets or sets the default file name extension.
		/// </summary>
		public string DefaultExt { get; set; }

		/// <summary>
		/// Gets or sets a string containing the file name selected in the file dialog box.
		/// </summary>
		public string FileName { get; set; }

		/// <summary>
		/// Gets the file names of all selected files in the dialog box.
		/// </summary>
		public string[] FileNames { get; set; }

		/// <summary>
		/// Gets or sets the current file name filter string, which determines the choices that appear in the "Save as file type" or "Files of type" box in the dialog box.
		/// </summary>
		public string Filter { get; set; }

		/// <summary>
		/// Gets or sets the initial directory that is displayed by the file dialog box.
		/// </summary>
		public string InitialDirectory { get; set; }

		/// <summary>
		/// Gets or sets the file dialog box title.
		/// </summary>
		public string Title { get; set; }

		#endregion
	}
}
