namespace SYRIVO.Helper.WPF.DialogService.FrameworkDialogs.FolderBrowse
{
	/// <summary>
	/// Interface describing a 'FolderBrowserDialog'.
	/// </summary>
	public interface IFolderBrowserDialog
	{
		#region Properties

		/// <summary>
		/// Gets or sets a descriptive label located above the tree view control in the dialog box.
		/// </summary>
		string Description { get; set; }

		/// <summary>
		/// Gets or sets the path selected by the user.
		/// </summary>
		string SelectedPath { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the New Folder button appears in the dialog box.
		/// </summary>
		bool ShowNewFolderButton { get; set; }

		#endregion
	}
}
