using System;

namespace SYRIVO.Helper.WPF.DialogService
{
	/// <summary>
	/// Interface describing the mappings between view models and the windows that show them.
	/// </summary>
	public interface IWindowViewModelMappings
	{
		/// <summary>
		/// Gets the window type based on registered ViewModel type.
		/// </summary>
		/// <param name="viewModelType">The type of the ViewModel.</param>
		/// <returns>The window type based on registered ViewModel type.</returns>
		Type GetWindowTypeFromViewModelType(Type viewModelType);
	}
}
