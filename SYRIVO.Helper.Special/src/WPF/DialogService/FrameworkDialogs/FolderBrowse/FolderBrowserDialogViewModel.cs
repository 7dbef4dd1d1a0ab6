namespace SYRIVO.Helper.WPF.DialogService.FrameworkDialogs.FolderBrowse
{
	/// <summary>
	/// This class is the view model for a 'FolderBrowserDialog' object.
	/// </summary>
	public class FolderBrowserDialogViewModel : IFolderBrowserDialog
	{
		#region Properties

		/// <summary>
		/// Gets or sets a descriptive label located above the tree view control in the BrowseForFolder dialog box.
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// Gets or sets the path selected by the user.
		/// </summary>
		public string SelectedPath { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the New Folder button appears in the folder browser dialog box.
		/// </summary>
		public bool ShowNewFolderButton { get; set; }

		#endregion
	}
}
