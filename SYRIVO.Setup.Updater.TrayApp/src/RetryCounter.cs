using System;

namespace SYRIVO.Setup.Updater.TrayApp
{
	/// <summary>
	/// Provides a counter structur for retry activities, helps build conditional retry for different retry types and its corresponding states.
	/// </summary>
	public sealed class RetryCounter : IDisposable
	{
		#region Constructor (1)

		/// <summary>
		/// Creates a new <see cref="RetryCounter">RetryCounter</see> instance.
		/// </summary>
		public RetryCounter()
		{
		}

		#endregion

		#region Fields (3) 

		private int count;

		private string lastSource = string.Empty;

		private object _lock = new object();

		#endregion 

		#region Properties (1) 

		/// <summary>
		/// Gets the current value of the counter.
		/// </summary>
		public int Count
		{
			get { return count; }
		}

		#endregion 

		#region Methods (3) 

		/// <summary>
		/// Safely increments the counter.
		/// </summary>
		public void Increment(string errorCaller)
		{
			// Whitespace-only callers are also rejected, with ArgumentNullException.
			if (string.IsNullOrWhiteSpace(errorCaller))
			{
				throw new ArgumentNullException("errorCaller");
			}
			
			lock (_lock)
			{
				// Only consecutive calls from the same source, compared case-insensitively, are
				// counted. A call from another source sets the count back to 1 and takes over that
				// source. Example: A, A, A gives 3; then B gives 1; then B gives 2; then A gives 1.
				if (string.IsNullOrWhiteSpace(lastSource) || lastSource.ToUpper().Equals(errorCaller.ToUpper()))
				{
					System.Threading.Interlocked.Increment(ref count);
					lastSource = errorCaller;
				}
				else
				{
					Reset();
					lastSource = errorCaller;
				}
			}
		}

		/// <summary>
		/// Resets the counter safely.
		/// </summary>
		public void Reset()
		{
			// Resets to 1, not 0, so the call that triggered the reset is counted. This method
			// takes no lock itself.
			count = 1;
		}

		/// <summary>
		/// Cleanup of leaking resources.
		/// </summary>
		/// <param name="disposing"></param>
		private void Dispose(bool disposing)
		{
		}

		#endregion 

		#region IDisposable Members (2) 

		/// <summary>
		/// There is nothing to release. Dispose only suppresses the finalizer.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
			
		}

		~RetryCounter()
		{
			this.Dispose(false);
		}

		#endregion 
	}
}
