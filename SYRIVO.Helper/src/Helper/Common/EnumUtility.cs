/*
 * Converts between strings and enum values, trying EnumMember attribute values before names, and
 * builds lists of enum values paired with display names. The throwing converters and the OrDefault
 * variant all rely on TryConvertToEnum, and the OrDefault path turns its null result for empty
 * input into default(TEnum). Localized lists are built once per enum type in a concurrent
 * dictionary, and callers always get a copy. CheckEnumType guards each generic entry point,
 * because the struct constraint alone allows non-enum types.
 */
namespace SYRIVO.Helper.Common {
	using System;
	using System.Collections;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using System.Linq.Expressions;
	using System.Reflection;
	using System.Runtime.Serialization;
	using SYRIVO.Helper.Common.ComponentModel;
	using Properties;
	using SYRIVO.Helper.Reflection;

	/// <summary>
	/// Contains methods related to Enumerations.
	/// </summary>
	public static class EnumUtility {
		/// <summary>
		/// Converts the given <see cref="String"/> value to an enum or returns null if the value is null or empty.
		/// <exception cref="ArgumentException"></exception>
		/// </summary>
		/// <typeparam name="TEnum">The enum to convert to.</typeparam>
		/// <param name="value">The string to convert to an enum.</param>
		public static TEnum? ConvertToEnum<TEnum>(string value) where TEnum : struct {
			TEnum? enumValue;
			// Throws only for a non-empty value that matches nothing; null or empty returns null.
			if(!TryConvertToEnum(out enumValue, value)) {
				throw new ArgumentException(Resources.EnumUtility_ValueNotFound.FormatString(value));
			}

			return enumValue;
		}

		/// <summary>
		/// Tries to convert the given <see cref="String"/> value to an enum or returns false if the conversion fails.
		/// </summary>
		/// <typeparam name="TEnum">The enum to convert to.</typeparam>
		/// <param name="result">Reference to the enum that will be the result of the conversion, if it was successful.</param>
		/// <param name="value">The string to convert to an enum.</param>
		public static bool TryConvertToEnum<TEnum>(out TEnum? result, string value) where TEnum : struct {
			result = null;

			var enumType = typeof(TEnum);
			CheckEnumType(enumType);

			// Empty input counts as success with a null result.
			if(String.IsNullOrEmpty(value)) {
				return true;
			}

			// EnumMember values are compared ordinally and case-sensitively before names, so a
			// member marked [EnumMember(Value = "A")] is found by "A".
			foreach(var name in Enum.GetNames(enumType)) {
				var enumMemberAttribute = (EnumMemberAttribute)enumType.GetField(name).GetCustomAttributes(typeof(EnumMemberAttribute), true).SingleOrDefault();
				if(enumMemberAttribute != null && enumMemberAttribute.Value == value) {
					result = (TEnum)Enum.Parse(enumType, name);
					return true;
				}
			}

			TEnum nonNullableResult;
			// The fallback parses names, comma-separated flag lists and numeric strings, so "5"
			// succeeds even when no member has the value 5; the match is case-sensitive.
			var isValidEnum = Enum.TryParse<TEnum>(value, out nonNullableResult);
			// The result is also set when parsing fails, so callers must check the return value.
			result = nonNullableResult;

			return isValidEnum;
		}

		/// <summary>
		/// Converts the given <see cref="String"/> value to an enum or returns the default value if the value is null or empty.
		/// </summary>
		/// <typeparam name="TEnum">The enum to convert to.</typeparam>
		/// <param name="value">The string to convert to an enum.</param>
		public static TEnum ConvertToEnumOrDefault<TEnum>(string value) where TEnum : struct {
			TEnum result;
			if(!TryConvertToEnumOrDefault(out result, value)) {
				throw new ArgumentException(Resources.EnumUtility_ValueNotFound.FormatString(value));
			}

			return result;
		}

		/// <summary>
		/// Tries to convert the given <see cref="String"/> value to an enum or returns false if the conversion fails.
		/// </summary>
		/// <typeparam name="TEnum">The enum to convert to.</typeparam>
		/// <param name="result">Reference to the enum that will be the result of the conversion, if it was successful.</param>
		/// <param name="value">The string to convert to an enum.</param>
		public static bool TryConvertToEnumOrDefault<TEnum>(out TEnum result, string value) where TEnum : struct {
			result = default(TEnum);

			TEnum? nullableResult;
			if(TryConvertToEnum<TEnum>(out nullableResult, value)) {
				// A successful empty input leaves result at default(TEnum), which is the first
				// value of the underlying type's zero.
				if(nullableResult.HasValue) {
					result = nullableResult.Value;
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Converts the given <paramref name="value"/> to its string enum representation, if the enum has EnumMember attributes.
		/// </summary>
		/// <typeparam name="TEnum">The enum type.</typeparam>
		/// <param name="value">The enum.</param>
		/// <returns></returns>
		public static string ConvertToEnumString<TEnum>(TEnum value) where TEnum : struct {
			var enumType = typeof(TEnum);
			CheckEnumType(enumType);

			// ToString gives the member name for defined values and a number or comma list for
			// others.
			var name = value.ToString();
			// A combined or undefined value has no field of its name and is written as its number, in any underlying type.
			var enumMemberAttribute = (EnumMemberAttribute)enumType.GetField(name)?.GetCustomAttributes(typeof(EnumMemberAttribute), true).SingleOrDefault();
			// Members without an EnumMember value, and combined or undefined values, are written
			// as their number, for example "3" for a flags value of 3, not as their name.
			if(enumMemberAttribute == null || String.IsNullOrEmpty(enumMemberAttribute.Value)) {
				return Convert.ToString(Convert.ChangeType(value, Enum.GetUnderlyingType(enumType), CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
			}

			return enumMemberAttribute.Value;
		}

		public static IList GetLocalizedValues(Type enumType) {
			// Calls the generic overload for enumType through reflection, with an empty array as
			// except, so no value is excluded.
			return typeof(EnumUtility).InvokeGenericStatic<IList>("GetLocalizedValues", enumType, new object[] { Array.CreateInstance(enumType, 0) });
		}

		/// <summary>
		/// Gets all localized enum values that matches the <typeparamref name="TEnum"/> type.
		/// <exception cref="ArgumentException"></exception>
		/// </summary>
		/// <typeparam name="TEnum">The enum type to get the localized values for.</typeparam>
		/// <param name="except">The enums not to add to the list.</param>
		public static IList<KeyValuePair<TEnum, string>> GetLocalizedValues<TEnum>(TEnum[] except = null) where TEnum : struct {
			var enumType = typeof(TEnum);
			CheckEnumType(enumType);

			// The update delegate returns the existing list, so each type's list is built once and
			// reused; under contention the factory may still run more than once.
			var keyValueList = (List<KeyValuePair<TEnum, string>>)_localizedValuesDictionary.AddOrUpdate(enumType, type_ => AddLocalizedValues<TEnum>(type_), (type_, list_) => list_);

			if(except != null) {
				// Both branches produce a new list, so callers can change the result without
				// touching the cached one.
				keyValueList = keyValueList.Where(element_ => !except.Contains(element_.Key)).ToList();
			} else {
				keyValueList = keyValueList.ToList();
			}

			return keyValueList;
		}

		private static IList AddLocalizedValues<TEnum>(Type type) where TEnum : struct {
			var list = new List<KeyValuePair<TEnum, string>>();

			// Gets all members.
			MemberInfo[] localizedMemberInfo = type.GetFields().Where(fieldInfo_ => !fieldInfo_.IsSpecialName).ToArray();

			//Gets all values.
			var values = localizedMemberInfo.Select(memberInfo_ => (TEnum)((FieldInfo)memberInfo_).GetValue(null)).ToArray();
			for(int i = 0; i < values.Length; i++) {
				list.Add(new KeyValuePair<TEnum, string>(values[i], DisplayUtility.GetDisplayName(localizedMemberInfo[i])));
			}

			return list;
		}

		private static void CheckEnumType(Type type) {
			// Only enum types have System.Enum as their direct base type.
			if(type.BaseType != typeof(Enum)) {
				throw new ArgumentException(Resources.EnumUtility_TypeIsNotAnEnum.FormatString(type.Name));
			}
		}

		/// <summary>
		/// Keyed by enum type; each value is the List&lt;KeyValuePair&lt;TEnum, string&gt;&gt; for
		/// that type, which the cast in GetLocalizedValues depends on.
		/// </summary>
		private static readonly ConcurrentDictionary<Type, IList> _localizedValuesDictionary = new ConcurrentDictionary<Type, IList>();
	}
}
