using System;
using System.Collections.Generic;

namespace SYRIVO.Helper.WPF.DialogService
{
	/// <summary>
	/// Locates the services of the application, e.g. the IDialogService and the IWindowViewModelMappings.
	/// </summary>
	public static class ServiceLocator
	{
		#region Fields

		/// <summary>
		/// The implementation of each registered service interface. The instance is created on the first
		/// Resolve, so services may be registered in any order.
		/// </summary>
		private static readonly Dictionary<Type, Lazy<object>> _services = new Dictionary<Type, Lazy<object>>();

		#endregion

		#region Methods

		/// <summary>
		/// Registers a service whose single instance every Resolve returns. A second registration of the
		/// same interface replaces the first.
		/// </summary>
		/// <typeparam name="TInterface">The interface of the service.</typeparam>
		/// <typeparam name="TImplementation">The implementation of the service.</typeparam>
		public static void RegisterSingleton<TInterface, TImplementation>() where TImplementation : TInterface, new()
		{
			lock (_services)
			{
				_services[typeof(TInterface)] = new Lazy<object>(() => new TImplementation());
			}
		}

		/// <summary>
		/// Resolves the service of the specified interface.
		/// </summary>
		/// <typeparam name="T">The interface of the service.</typeparam>
		/// <returns>The single instance of the registered implementation.</returns>
		/// <exception cref="InvalidOperationException">No service is registered for the interface.</exception>
		public static T Resolve<T>()
		{
			Lazy<object> service;
			lock (_services)
			{
				if (!_services.TryGetValue(typeof(T), out service))
				{
					throw new InvalidOperationException(string.Format("No service is registered for '{0}'.", typeof(T).FullName));
				}
			}

			return (T)service.Value;
		}

		#endregion
	}
}
