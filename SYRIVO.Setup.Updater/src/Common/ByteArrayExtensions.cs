namespace SYRIVO.Helper.Common
{
	/// <summary>
	/// Extension methods for byte arrays.
	/// </summary>
	public static class ByteArrayExtensions
	{
		/// <summary>
		/// Determines whether both arrays hold the same bytes (two null arrays are equal).
		/// </summary>
		public static bool IsEqualTo(this byte[] source, byte[] other)
		{
			if (ReferenceEquals(source, other))
			{
				return true;
			}

			if (source == null || other == null || source.Length != other.Length)
			{
				return false;
			}

			for (int i = 0; i < source.Length; i++)
			{
				if (source[i] != other[i])
				{
					return false;
				}
			}

			return true;
		}
	}
}
