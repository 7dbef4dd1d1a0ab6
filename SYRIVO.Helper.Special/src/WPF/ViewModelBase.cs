namespace SYRIVO.Helper.WPF
{
	using System;
	using System.ComponentModel;

	/// <summary>
	/// Base class of all view models: it raises PropertyChanged, holds the display name and implements the dispose
	/// pattern, so that a derived view model releases its subscriptions in an override of Dispose(bool).
	/// </summary>
	public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
	{
		#region Events

		/// <summary>
		/// Raised when a property of this view model has a new value.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		#region Properties

		/// <summary>
		/// Gets the user-friendly name of this view model.
		/// </summary>
		public virtual string DisplayName { get; protected set; }

		#endregion

		#region Methods

		/// <summary>
		/// Raises PropertyChanged for the named property.
		/// </summary>
		/// <param name="propertyName">The name of the property that has a new value.</param>
		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = this.PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Releases what the view model holds.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Derived view models release their resources and subscriptions here and call the base.
		/// </summary>
		/// <param name="disposing">true when called from Dispose; false from a finalizer.</param>
		protected virtual void Dispose(bool disposing)
		{
		}

		#endregion
	}
}
