namespace SYRIVO.Helper.WPF.DialogService.FrameworkDialogs.OpenFile
{
	/// <summary>
	/// This class is the view model for an 'OpenFileDialog' object.
	/// </summary>
	public class OpenFileDialogViewModel : FileDialogViewModel, IOpenFileDialog
	{
		#region Properties

		/// <summary>
		/// Gets or sets a value indicating whether multiple files can be selected in the 'OpenFileDialog' instance.
		/// </summary>
		public bool Multiselect { get; set; }

		#endregion
	}
}
