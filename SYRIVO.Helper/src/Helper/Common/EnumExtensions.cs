/*
 * Adds a string extension that forwards to EnumUtility.ConvertToEnum, so null or empty gives null
 * and an unmatched value throws an ArgumentException.
 */
namespace SYRIVO.Helper.Common {
	using System;

	/// <summary>
	/// Contains extention methods on enums.
	/// </summary>
	public static class EnumExtensions {
		/// <summary>
		/// Converts the given <see cref="String"/> value to an enum or returns null if the value is null or empty.
		/// </summary>
		/// <typeparam name="TEnum">The enum to convert to.</typeparam>
		/// <param name="value">The string to convert to an enum.</param>
		public static TEnum? ConvertToEnum<TEnum>(this String value) where TEnum : struct {
			return EnumUtility.ConvertToEnum<TEnum>(value);
		}
	}
}
