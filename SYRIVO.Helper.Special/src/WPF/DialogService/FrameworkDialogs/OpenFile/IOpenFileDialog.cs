namespace SYRIVO.Helper.WPF.DialogService.FrameworkDialogs.OpenFile
{
	/// <summary>
	/// Interface describing an 'OpenFileDialog'.
	/// </summary>
	public interface IOpenFileDialog : IFileDialog
	{
		#region Properties

		/// <summary>
		/// Gets or sets a value indicating whether multiple files can be selected.
		/// </summary>
		bool Multiselect { get; set; }

		#endregion
	}
}
