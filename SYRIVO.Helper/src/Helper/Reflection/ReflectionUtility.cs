using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using SYRIVO.Helper.Common;

namespace SYRIVO.Helper.Reflection
{
	public static class ReflectionUtility
	{
		#region
		// 変数
		private static readonly ConcurrentDictionary<object, ConstructorInfo> _cachedConstructorInfoDictionary = new ConcurrentDictionary<object, ConstructorInfo>();
		private static readonly ConcurrentDictionary<object, MethodInfo> _cachedMethodInfoDictionary = new ConcurrentDictionary<object, MethodInfo>();
		private static readonly ConcurrentDictionary<Type, ConcurrentDictionary<object, object>> _cachedMemberInfoDictionary = new ConcurrentDictionary<Type, ConcurrentDictionary<object, object>>();
		private const BindingFlags _allStatic = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;
		private const BindingFlags _allInstance = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
		#endregion
		#region
		// インスタンスオブジェクトの作成を行う

		/// <summary>
		///  インスタンスを作成する
		/// </summary>
		/// <typeparam name="TObject">作成するインスタンスの型</typeparam>
		/// <param name="parameters">引数</param>
		/// <returns>インスタンス</returns>
		public static TObject CreateInstance<TObject>(object[] parameters = null)
			where TObject : class
		{
			return CreateInstance<TObject>(typeof(TObject), parameters);
		}

		/// <summary>
		///  インスタンスを作成する
		/// </summary>
		/// <typeparam name="TObject">作成するインスタンスの型</typeparam>
		/// <param name="instance">インスタンス</param>
		/// <param name="parameters">引数</param>
		/// <returns>成功可否</returns>
		public static bool TryCreateInstance<TObject>(out TObject instance, object[] parameters = null)
			where TObject : class
		{
			return TryCreateInstance(typeof(TObject), out instance, parameters);
		}

		/// <summary>
		///  任意の型のインスタンスを作成する
		/// </summary>
		/// <typeparam name="TObject">作成するインスタンスの型</typeparam>
		/// <param name="type">作成する型情報</param>
		/// <param name="parameters">引数</param>
		/// <returns>作成したインスタンス</returns>
		public static TObject CreateInstance<TObject>(Type type, object[] parameters = null)
			where TObject : class
		{
			return (TObject)CreateInstance(type, parameters);
		}

		/// <summary>
		///  任意の型のインスタンスを作成する
		/// </summary>
		/// <typeparam name="TObject">作成するインスタンスの型</typeparam>
		/// <param name="type">作成する型情報</param>
		/// <param name="instance">作成したインスタンス</param>
		/// <param name="parameters">引数</param>
		/// <returns>成功可否</returns>
		public static bool TryCreateInstance<TObject>(Type type, out TObject instance, object[] parameters = null)
			where TObject : class
		{
			object tmp;
			var result = TryCreateInstance(type, out tmp, parameters);
			// When the created object is not a TObject this cast throws InvalidCastException, even
			// though the Try method itself reported success.
			instance = (TObject)tmp;
			return result;
		}

		/// <summary>
		///  任意の型のインスタンスを作成する
		/// </summary>
		/// <param name="type">作成する型情報</param>
		/// <param name="parameters">引数</param>
		/// <returns>作成したインスタンス</returns>
		public static object CreateInstance(Type type, object[] parameters = null)
		{
			object instance;
			if (!TryCreateInstance(type, out instance, parameters))
			{
				// MissingFieldException is thrown here with "Constructor" as the member name even
				// though the missing member is a constructor.
				throw new MissingFieldException(type.Name, "Constructor");
			}
			return instance;
		}

		/// <summary>
		///  任意の型のインスタンスを作成する
		/// </summary>
		/// <param name="type">作成する型情報</param>
		/// <param name="instance">作成したインスタンス</param>
		/// <param name="parameters">引数</param>
		/// <returns>成功可否</returns>
		public static bool TryCreateInstance(Type type, out object instance, object[] parameters = null)
		{
			instance = null;

			var parameterTypes = GetParameterTypes(parameters);
			// With no arguments this looks for the parameterless constructor, including a
			// non-public one.
			var constructorInfo = GetCachedConstructorInfo(type, parameterTypes, _allInstance);
			if (constructorInfo != null)
			{
				instance = constructorInfo.Invoke(parameters);
			}

			// Success means the constructor was found. When it is missing the result is false and
			// instance stays null; exceptions thrown by the constructor itself come back from
			// Invoke wrapped in TargetInvocationException.
			return (instance != null);
		}
		#endregion
		#region
		// フィールドの値取得および書き込みに関する処理

		/// <summary>
		///  フィールドの値を取得する
		/// </summary>
		/// <typeparam name="TField">フィールドの値の型</typeparam>
		/// <param name="type">対象のクラスの型</param>
		/// <param name="fieldName">フィールド名</param>
		/// <returns>フィールドの値</returns>
		public static TField GetStaticFieldValue<TField>(Type type, string fieldName)
		{
			TField result;
			if (!TryGetStaticFieldValueCore(out result, type, fieldName))
			{
				// 対象のフィールドがみつからなければ例外
				throw new MissingFieldException(type.Name, fieldName);
			}
			// A field that exists but holds null is still a success; the exception is thrown only
			// when no field is found.
			return result;
		}

		/// <summary>
		///  フィールドの値を取得する
		/// </summary>
		/// <typeparam name="TField">フィールドの値の型</typeparam>
		/// <param name="type">対象のクラスの型</param>
		/// <param name="fieldName">フィールド名</param>
		/// <returns>フィールドの値</returns>
		public static TField GetStaticFieldValueOrDefault<TField>(Type type, string fieldName)
		{
			TField result;
			// The result is default(TField) only when the field is missing. A failed cast still
			// throws.
			TryGetStaticFieldValueCore(out result, type, fieldName);
			return result;
		}

		/// <summary>
		///  フィールドの値を取得する
		/// </summary>
		/// <typeparam name="TField">フィールドの値の型</typeparam>
		/// <param name="type">対象のクラスの型</param>
		/// <param name="result">フィールドの値</param>
		/// <param name="fieldName">フィールド名</param>
		/// <returns>成功可否</returns>
		public static bool TryGetStaticFieldValue<TField>(Type type, out TField result, string fieldName)
		{
			// 対象のフィールドを取得する
			return TryGetStaticFieldValueCore(out result, type, fieldName);
		}

		/// <summary>
		///  静的フィールドの値を変更する
		/// </summary>
		/// <param name="type"> 対象のクラスの型 </param>
		/// <param name="fieldName"> 変更するフィールド名 </param>
		/// <param name="newValue"> フィールドに指定する値 </param>
		public static void SetStaticFieldValue(Type type, string fieldName, object newValue)
		{
			// 引数で渡されたクラスの型から再帰的に対象のフィールドを取得
			var fieldInfo = GetCachedMemberInfo(type, fieldName, _allStatic, (typeToCheck_) => typeToCheck_.GetField(fieldName, _allStatic));

			// フィールドが取得できなかった場合は例外
			if (fieldInfo == null)
			{
				throw new MissingFieldException(type.Name, fieldName);
			}

			// フィールドに値を設定
			fieldInfo.SetValue(null, newValue);
		}

		/// <summary>
		///  フィールドの値を取得する
		/// </summary>
		/// <typeparam name="TField">フィールドの値の型</typeparam>
		/// <param name="instance">フィールドを取得対象のインスタンス</param>
		/// <param name="fieldName">フィールド名</param>
		/// <returns>フィールドの値</returns>
		public static TField GetFieldValue<TField>(object instance, string fieldName)
		{
			TField result;
			// A null instance throws NullReferenceException inside the core method instead of
			// MissingFieldException.
			if (!TryGetFieldValueCore(out result, instance, fieldName))
			{
				// 対象のフィールドがみつからなければ例外
				throw new MissingFieldException(instance.GetType().Name, fieldName);
			}
			return result;
		}

		/// <summary>
		///  フィールドの値を取得する
		/// </summary>
		/// <typeparam name="TField">フィールドの値の型</typeparam>
		/// <param name="instance">フィールドを取得対象のインスタンス</param>
		/// <param name="fieldName">フィールド名</param>
		/// <returns>フィールドの値</returns>
		public static TField GetFieldValueOrDefault<TField>(object instance, string fieldName)
		{
			TField result;
			TryGetFieldValueCore(out result, instance, fieldName);
			return result;
		}

		/// <summary>
		///  フィールドの値を取得する
		/// </summary>
		/// <typeparam name="TField">フィールドの値の型</typeparam>
		/// <param name="instance">フィールドを取得対象のインスタンス</param>
		/// <param name="result">フィールドの値</param>
		/// <param name="fieldName">フィールド名</param>
		/// <returns>成功可否</returns>
		public static bool TryGetFieldValue<TField>(object instance, out TField result, string fieldName)
		{
			// インスタンスから対象のフィールドを取得する
			return TryGetFieldValueCore(out result, instance, fieldName);
		}

		/// <summary>
		///  フィールドの値を変更する
		/// </summary>
		/// <param name="instance"> 対象のインスタンス </param>
		/// <param name="fieldName"> 変更するフィールド名 </param>
		/// <param name="newValue"> フィールドに指定する値 </param>
		public static void SetFieldValue(object instance, string fieldName, object newValue)
		{
			// インスタンスが実装する型を取得する
			var type = instance.GetType();

			// 実装する型から再帰的に対象のフィールドを取得
			var fieldInfo = GetCachedMemberInfo(type, fieldName, _allInstance, (typeToCheck_) => typeToCheck_.GetField(fieldName, _allInstance));

			// フィールドが取得できなかった場合は例外
			if (fieldInfo == null)
			{
				throw new MissingFieldException(type.Name, fieldName);
			}

			// フィールドに値を設定
			fieldInfo.SetValue(instance, newValue);
		}
		#endregion
		#region
		// プロパティの値取得、書き込みに関する処理

		/// <summary>
		///  プロパティの値を取得する
		/// </summary>
		/// <typeparam name="TProperty">プロパティの値の型</typeparam>
		/// <param name="type">対象のクラスの型</param>
		/// <param name="propertyName">プロパティ名</param>
		/// <returns>プロパティの値</returns>
		public static TProperty GetStaticPropertyValue<TProperty>(Type type, string propertyName)
		{
			TProperty result;
			if (!TryGetStaticPropertyValueCore(out result, type, propertyName))
			{
				// 対象のプロパティがみつからなければ例外
				throw new MissingFieldException(type.Name, propertyName);
			}
			return result;
		}

		/// <summary>
		///  プロパティの値を取得する
		/// </summary>
		/// <typeparam name="TProperty">プロパティの値の型</typeparam>
		/// <param name="type">対象のクラスの型</param>
		/// <param name="propertyName">プロパティ名</param>
		/// <returns>プロパティの値</returns>
		public static TProperty GetStaticPropertyValueOrDefault<TProperty>(Type type, string propertyName)
		{
			TProperty result;
			TryGetStaticPropertyValueCore(out result, type, propertyName);
			return result;
		}

		/// <summary>
		///  プロパティの値を取得する
		/// </summary>
		/// <typeparam name="TProperty">プロパティの値の型</typeparam>
		/// <param name="type">対象のクラスの型</param>
		/// <param name="result">プロパティの値</param>
		/// <param name="propertyName">プロパティ名</param>
		/// <returns>成功可否</returns>
		public static bool TryGetStaticPropertyValue<TProperty>(Type type, out TProperty result, string propertyName)
		{
			// 対象のプロパティを取得する
			return TryGetStaticPropertyValueCore(out result, type, propertyName);
		}

		/// <summary>
		///  プロパティの値を変更する
		/// </summary>
		/// <param name="type"> 対象のクラスの型 </param>
		/// <param name="propertyName"> プロパティ名 </param>
		/// <param name="newValue"> プロパティ値 </param>
		public static void SetStaticPropertyValue(Type type, string propertyName, object newValue)
		{
			// 引数で渡されたクラスの型から再帰的に対象のプロパティを取得
			var propertyInfo = GetCachedMemberInfo(type, propertyName, _allStatic, (typeToCheck_) => typeToCheck_.GetProperty(propertyName, _allStatic));

			// プロパティが取得できなかった場合は例外
			if (propertyInfo == null)
			{
				throw new MissingFieldException(type.Name, propertyName);
			}

			// プロパティに値を設定
			propertyInfo.SetValue(null, newValue, null);
		}

		/// <summary>
		///  プロパティの値を取得する
		/// </summary>
		/// <typeparam name="TProperty">プロパティの値の型</typeparam>
		/// <param name="instance">プロパティを取得対象のインスタンス</param>
		/// <param name="propertyName">プロパティ名</param>
		/// <returns>プロパティの値</returns>
		public static TProperty GetPropertyValue<TProperty>(object instance, string propertyName)
		{
			TProperty result;
			if (!TryGetPropertyValueCore(out result, instance, propertyName))
			{
				// 対象のプロパティがみつからなければ例外
				throw new MissingFieldException(instance.GetType().Name, propertyName);
			}
			return result;
		}

		/// <summary>
		///  プロパティの値を取得する
		/// </summary>
		/// <typeparam name="TProperty">プロパティの値の型</typeparam>
		/// <param name="instance">プロパティを取得対象のインスタンス</param>
		/// <param name="propertyName">プロパティ名</param>
		/// <returns>プロパティの値</returns>
		public static TProperty GetPropertyValueOrDefault<TProperty>(object instance, string propertyName)
		{
			TProperty result;
			TryGetPropertyValueCore(out result, instance, propertyName);
			return result;
		}

		/// <summary>
		///  プロパティの値を取得する
		/// </summary>
		/// <typeparam name="TProperty">プロパティの値の型</typeparam>
		/// <param name="instance">プロパティを取得対象のインスタンス</param>
		/// <param name="result">プロパティの値</param>
		/// <param name="propertyName">プロパティ名</param>
		/// <returns>成功可否</returns>
		public static bool TryGetPropertyValue<TProperty>(object instance, out TProperty result, string propertyName)
		{
			// 対象のプロパティを取得する
			return TryGetPropertyValueCore(out result, instance, propertyName);
		}

		/// <summary>
		///  プロパティの値を変更する
		/// </summary>
		/// <param name="instance"> 対象のインスタンス </param>
		/// <param name="propertyName"> プロパティ名 </param>
		/// <param name="newValue"> プロパティ値 </param>
		public static void SetPropertyValue(object instance, string propertyName, object newValue)
		{
			// プロパティの型情報から再帰的に対象のプロパティのクラス情報を取得
			if (!TrySetPropertyValueCore(instance, propertyName, newValue))
			{
				// 対象のプロパティがみつからなければ例外
				throw new MissingFieldException(instance.GetType().Name, propertyName);
			}
		}

		/// <summary>
		///  プロパティの値を変更する
		/// </summary>
		/// <param name="instance"> 対象のインスタンス </param>
		/// <param name="propertyName"> プロパティ名 </param>
		/// <param name="newValue"> プロパティ値 </param>
		public static bool TrySetPropertyValue(object instance, string propertyName, object newValue)
		{
			return TrySetPropertyValueCore(instance, propertyName, newValue);
		}

		/// <summary>
		///  指定のプロパティがあるか判定する
		/// </summary>
		/// <typeparam name="TClass">対象のクラスの型</typeparam>
		/// <param name="instance"> 対象のインスタンス </param>
		/// <param name="propertyName"> プロパティ名 </param>
		/// <returns>判定結果</returns>
		public static bool HasProperty<TClass>(TClass instance, string propertyName)
		{
			// The lookup uses the runtime type of the instance, so a property declared only on a
			// derived type is found too; a null instance falls back to the compile-time TClass.
			return HasProperty(instance != null ? instance.GetType() : typeof(TClass), propertyName);
		}

		/// <summary>
		///  指定のプロパティがあるか判定する
		/// </summary>
		/// <param name="type"> 対象のクラスの型 </param>
		/// <param name="propertyName"> プロパティ名 </param>
		/// <returns>判定結果</returns>
		public static bool HasProperty(Type type, string propertyName)
		{
			if (type == null)
			{
				throw new ArgumentNullException("type");
			}
			if (string.IsNullOrEmpty(propertyName))
			{
				// An empty name is rejected as well as null, even though the exception type names
				// only null.
				throw new ArgumentNullException("propertyName");
			}

			// Only instance properties are found, and the answer is cached per type and name.
			return GetCachedMemberInfo(type, propertyName, _allInstance, (typeToCheck_) => typeToCheck_.GetProperty(propertyName, _allInstance)) != null;
		}
		#endregion
		#region
		// メソッドの呼び出しに関する処理

		/// <summary>
		///  メソッドの呼び出し
		/// </summary>
		/// <param name="instance">インスタンス</param>
		/// <param name="methodName">メソッド名</param>
		/// <param name="parameters">引数</param>
		public static void Invoke(object instance, string methodName, object[] parameters = null)
		{
			Invoke<object>(instance, methodName, parameters);
		}

		/// <summary>
		///  メソッドの呼び出し
		/// </summary>
		/// <param name="instance">インスタンス</param>
		/// <param name="methodName">メソッド名</param>
		/// <param name="parameters">引数</param>
		public static bool TryInvoke(object instance, string methodName, object[] parameters = null)
		{
			object result;
			return TryInvoke(instance, out result, methodName, parameters);
		}

		/// <summary>
		///  メソッドの呼び出し
		/// </summary>
		/// <typeparam name="TResult">結果の型</typeparam>
		/// <param name="instance">インスタンス</param>
		/// <param name="methodName">メソッド名</param>
		/// <param name="parameters">引数</param>
		public static TResult Invoke<TResult>(object instance, string methodName, object[] parameters = null)
		{
			TResult result;
			if (!TryInvoke(instance, out result, methodName, parameters))
			{
				// 対象のメソッドがみつからなければ例外
				throw new MissingMethodException(instance.GetType().Name, methodName);
			}
			return result;
		}

		/// <summary>
		///  メソッドの呼び出し
		/// </summary>
		/// <typeparam name="TResult">結果の型</typeparam>
		/// <param name="instance">インスタンス</param>
		/// <param name="methodName">メソッド名</param>
		/// <param name="parameters">引数</param>
		public static bool TryInvoke<TResult>(object instance, out TResult result, string methodName, object[] parameters = null)
		{
			var parameterTypes = GetParameterTypes(parameters);
			// No type arguments are passed, so a generic method definition is never closed here.
			// Parameters that use its type parameters do not accept ordinary argument types, so
			// such a method is normally skipped.
			var methodInfo = GetCachedMethodInfo(instance.GetType(), methodName, new Type[0], parameterTypes, _allInstance);

			result = default(TResult);
			if (methodInfo != null)
			{
				// A void method returns null, which casts to any reference type or nullable
				// TResult. A non-nullable value type as TResult throws NullReferenceException when
				// unboxing that null.
				result = (TResult)methodInfo.Invoke(instance, parameters);
			}

			// The result reports whether a method was found, not what it returned. A method that
			// returns null still counts as success.
			return methodInfo != null;
		}

		/// <summary>
		///  静的メソッドの呼び出し
		/// </summary>
		/// <param name="type">型</param>
		/// <param name="methodName">メソッド名</param>
		/// <param name="parameters">引数</param>
		public static void InvokeStatic(Type type, string methodName, object[] parameters = null)
		{
			InvokeStatic<object>(type, methodName, parameters);
		}

		/// <summary>
		///  静的メソッドの呼び出し
		/// </summary>
		/// <param name="type">型</param>
		/// <param name="methodName">メソッド名</param>
		/// <param name="parameters">引数</param>
		public static bool TryInvokeStatic(Type type, string methodName, object[] parameters = null)
		{
			object result;
			return TryInvokeStatic(type, out result, methodName, parameters);
		}

		/// <summary>
		///  静的メソッドの呼び出し
		/// </summary>
		/// <typeparam name="TResult">結果の型</typeparam>
		/// <param name="type">型</param>
		/// <param name="methodName">メソッド名</param>
		/// <param name="parameters">引数</param>
		public static TResult InvokeStatic<TResult>(Type type, string methodName, object[] parameters = null)
		{
			TResult result;
			if (!TryInvokeStatic(type, out result, methodName, parameters))
			{
				// 対象のメソッドがみつからなければ例外
				throw new MissingMethodException(type.Name, methodName);
			}
			return result;
		}

		/// <summary>
		///  静的メソッドの呼び出し
		/// </summary>
		/// <typeparam name="TResult">結果の型</typeparam>
		/// <param name="type">型</param>
		/// <param name="methodName">メソッド名</param>
		/// <param name="parameters">引数</param>
		public static bool TryInvokeStatic<TResult>(Type type, out TResult result, string methodName, object[] parameters = null)
		{
			var parameterTypes = GetParameterTypes(parameters);
			// Only static methods declared on this exact type are searched. Unlike fields and
			// properties, base types are not walked.
			var methodInfo = GetCachedMethodInfo(type, methodName, new Type[0], parameterTypes, _allStatic);

			result = default(TResult);
			if (methodInfo != null)
			{
				result = (TResult)methodInfo.Invoke(null, parameters);
			}

			return methodInfo != null;
		}

		/// <summary>
		///  ジェネリックメソッドの呼び出し
		/// </summary>
		/// <param name="instance">インスタンス</param>
		/// <param name="methodName">メソッド名</param>
		/// <param name="genericArgumentType">ジェネリック型</param>
		/// <param name="parameters">引数</param>
		public static void InvokeGeneric(object instance, string methodName, Type genericArgumentType, object[] parameters = null)
		{
			InvokeGeneric<object>(instance, methodName, genericArgumentType, parameters);
		}

		/// <summary>
		///  ジェネリックメソッドの呼び出し
		/// </summary>
		/// <param name="instance">インスタンス</param>
		/// <param name="methodName">メソッド名</param>
		/// <param name="genericArgumentType">ジェネリック型</param>
		/// <param name="parameters">引数</param>
		public static bool TryInvokeGeneric(object instance, string methodName, Type genericArgumentType, object[] parameters = null)
		{
			object result;
			return TryInvokeGeneric(instance, out result, methodName, genericArgumentType, parameters);
		}

		/// <summary>
		///  ジェネリックメソッドの呼び出し
		/// </summary>
		/// <param name="instance">インスタンス</param>
		/// <param name="methodName">メソッド名</param>
		/// <param name="genericArgumentType1">ジェネリック型１</param>
		/// <param name="genericArgumentType2">ジェネリック型２</param>
		/// <param name="parameters">引数</param>
		public static void InvokeGeneric(object instance, string methodName, Type genericArgumentType1, Type genericArgumentType2, object[] parameters = null)
		{
			InvokeGeneric<object>(instance, methodName, genericArgumentType1, genericArgumentType2, parameters);
		}

		/// <summary>
		///  ジェネリックメソッドの呼び出し
		/// </summary>
		/// <param name="instance">インスタンス</param>
		/// <param name="methodName">メソッド名</param>
		/// <param name="genericArgumentType1">ジェネリック型１</param>
		/// <param name="genericArgumentType2">ジェネリック型２</param>
		/// <param name="parameters">引数</param>
		public static bool TryInvokeGeneric(object instance, string methodName, Type genericArgumentType1, Type genericArgumentType2, object[] parameters = null)
		{
			object result;
			return TryInvokeGeneric(instance, out result, methodName, genericArgumentType1, genericArgumentType2, parameters);
		}

		/// <summary>
		///  ジェネリックメソッドの呼び出し
		/// </summary>
		/// <typeparam name="TResult">結果の型</typeparam>
		/// <param name="instance">インスタンス</param>
		/// <param name="methodName">メソッド名</param>
		/// <param name="genericArgumentType">ジェネリック型</param>
		/// <param name="parameters">引数</param>
		public static TResult InvokeGeneric<TResult>(object instance, string methodName, Type genericArgumentType, object[] parameters = null)
		{
			TResult result;
			if (!TryInvokeGeneric(instance, out result, methodName, genericArgumentType, parameters))
			{
				// 対象のメソッドがみつからなければ例外
				throw new MissingMethodException(instance.GetType().Name, methodName);
			}
			return result;
		}

		/// <summary>
		///  ジェネリックメソッドの呼び出し
		/// </summary>
		/// <typeparam name="TResult">結果の型</typeparam>
		/// <param name="instance">インスタンス</param>
		/// <param name="methodName">メソッド名</param>
		/// <param name="genericArgumentType">ジェネリック型</param>
		/// <param name="parameters">引数</param>
		public static bool TryInvokeGeneric<TResult>(object instance, out TResult result, string methodName, Type genericArgumentType, object[] parameters = null)
		{
			var parameterTypes = GetParameterTypes(parameters);
			// Only the given type argument is applied. A method that takes two type parameters
			// is skipped.
			var methodInfo = GetCachedMethodInfo(instance.GetType(), methodName, new[] { genericArgumentType }, parameterTypes, _allInstance);

			result = default(TResult);
			if (methodInfo != null)
			{
				result = (TResult)methodInfo.Invoke(instance, parameters);
			}

			return methodInfo != null;
		}

		/// <summary>
		///  ジェネリックメソッドの呼び出し
		/// </summary>
		/// <typeparam name="TResult">結果の型</typeparam>
		/// <param name="instance">インスタンス</param>
		/// <param name="methodName">メソッド名</param>
		/// <param name="genericArgumentType1">ジェネリック型１</param>
		/// <param name="genericArgumentType2">ジェネリック型２</param>
		/// <param name="parameters">引数</param>
		public static TResult InvokeGeneric<TResult>(object instance, string methodName, Type genericArgumentType1, Type genericArgumentType2, object[] parameters = null)
		{
			TResult result;
			if (!TryInvokeGeneric(instance, out result, methodName, genericArgumentType1, genericArgumentType2, parameters))
			{
				// 対象のメソッドがみつからなければ例外
				throw new MissingMethodException(instance.GetType().Name, methodName);
			}
			return result;
		}

		/// <summary>
		///  ジェネリックメソッドの呼び出し
		/// </summary>
		/// <typeparam name="TResult">結果の型</typeparam>
		/// <param name="instance">インスタンス</param>
		/// <param name="methodName">メソッド名</param>
		/// <param name="genericArgumentType1">ジェネリック型１</param>
		/// <param name="genericArgumentType2">ジェネリック型２</param>
		/// <param name="parameters">引数</param>
		public static bool TryInvokeGeneric<TResult>(object instance, out TResult result, string methodName, Type genericArgumentType1, Type genericArgumentType2, object[] parameters = null)
		{
			var parameterTypes = GetParameterTypes(parameters);
			// Two type arguments: a generic method of the same name that takes one type
			// parameter is skipped.
			var methodInfo = GetCachedMethodInfo(instance.GetType(), methodName, new[] { genericArgumentType1, genericArgumentType2 }, parameterTypes, _allInstance);

			result = default(TResult);
			if (methodInfo != null)
			{
				result = (TResult)methodInfo.Invoke(instance, parameters);
			}

			return methodInfo != null;
		}

		/// <summary>
		///  静的ジェネリックメソッドの呼び出し
		/// </summary>
		/// <param name="type">型</param>
		/// <param name="methodName">メソッド名</param>
		/// <param name="genericArgumentType">ジェネリック型</param>
		/// <param name="parameters">引数</param>
		public static void InvokeGenericStatic(Type type, string methodName, Type genericArgumentType, object[] parameters = null)
		{
			InvokeGenericStatic<object>(type, methodName, genericArgumentType, parameters);
		}

		/// <summary>
		///  静的ジェネリックメソッドの呼び出し
		/// </summary>
		/// <param name="type">型</param>
		/// <param name="methodName">メソッド名</param>
		/// <param name="genericArgumentType">ジェネリック型</param>
		/// <param name="parameters">引数</param>
		public static bool TryInvokeGenericStatic(Type type, string methodName, Type genericArgumentType, object[] parameters = null)
		{
			object result;
			return TryInvokeGenericStatic(type, out result, methodName, genericArgumentType, parameters);
		}

		/// <summary>
		///  静的ジェネリックメソッドの呼び出し
		/// </summary>
		/// <param name="type">型</param>
		/// <param name="methodName">メソッド名</param>
		/// <param name="genericArgumentType1">ジェネリック型１</param>
		/// <param name="genericArgumentType2">ジェネリック型２</param>
		/// <param name="parameters">引数</param>
		public static void InvokeGenericStatic(Type type, string methodName, Type genericArgumentType1, Type genericArgumentType2, object[] parameters = null)
		{
			InvokeGenericStatic<object>(type, methodName, genericArgumentType1, genericArgumentType2, parameters);
		}

		/// <summary>
		///  静的ジェネリックメソッドの呼び出し
		/// </summary>
		/// <param name="type">型</param>
		/// <param name="methodName">メソッド名</param>
		/// <param name="genericArgumentType1">ジェネリック型１</param>
		/// <param name="genericArgumentType2">ジェネリック型２</param>
		/// <param name="parameters">引数</param>
		public static bool TryInvokeGenericStatic(Type type, string methodName, Type genericArgumentType1, Type genericArgumentType2, object[] parameters = null)
		{
			object result;
			return TryInvokeGenericStatic(type, out result, methodName, genericArgumentType1, genericArgumentType2, parameters);
		}

		/// <summary>
		///  静的ジェネリックメソッドの呼び出し
		/// </summary>
		/// <typeparam name="TResult">結果の型</typeparam>
		/// <param name="type">型</param>
		/// <param name="methodName">メソッド名</param>
		/// <param name="genericArgumentType">ジェネリック型</param>
		/// <param name="parameters">引数</param>
		public static TResult InvokeGenericStatic<TResult>(Type type, string methodName, Type genericArgumentType, object[] parameters = null)
		{
			TResult result;
			if (!TryInvokeGenericStatic(type, out result, methodName, genericArgumentType, parameters))
			{
				// 対象のメソッドがみつからなければ例外
				throw new MissingMethodException(type.Name, methodName);
			}
			return result;
		}

		/// <summary>
		///  静的ジェネリックメソッドの呼び出し
		/// </summary>
		/// <typeparam name="TResult">結果の型</typeparam>
		/// <param name="type">型</param>
		/// <param name="methodName">メソッド名</param>
		/// <param name="genericArgumentType">ジェネリック型</param>
		/// <param name="parameters">引数</param>
		public static bool TryInvokeGenericStatic<TResult>(Type type, out TResult result, string methodName, Type genericArgumentType, object[] parameters = null)
		{
			var parameterTypes = GetParameterTypes(parameters);
			var methodInfo = GetCachedMethodInfo(type, methodName, new[] { genericArgumentType }, parameterTypes, _allStatic);

			result = default(TResult);
			if (methodInfo != null)
			{
				result = (TResult)methodInfo.Invoke(null, parameters);
			}

			return methodInfo != null;
		}

		/// <summary>
		///  静的ジェネリックメソッドの呼び出し
		/// </summary>
		/// <typeparam name="TResult">結果の型</typeparam>
		/// <param name="type">型</param>
		/// <param name="methodName">メソッド名</param>
		/// <param name="genericArgumentType1">ジェネリック型１</param>
		/// <param name="genericArgumentType2">ジェネリック型２</param>
		/// <param name="parameters">引数</param>
		public static TResult InvokeGenericStatic<TResult>(Type type, string methodName, Type genericArgumentType1, Type genericArgumentType2, object[] parameters = null)
		{
			TResult result;
			if (!TryInvokeGenericStatic(type, out result, methodName, genericArgumentType1, genericArgumentType2, parameters))
			{
				// 対象のメソッドがみつからなければ例外
				throw new MissingMethodException(type.Name, methodName);
			}
			return result;
		}

		/// <summary>
		///  静的ジェネリックメソッドの呼び出し
		/// </summary>
		/// <typeparam name="TResult">結果の型</typeparam>
		/// <param name="type">型</param>
		/// <param name="methodName">メソッド名</param>
		/// <param name="genericArgumentType1">ジェネリック型１</param>
		/// <param name="genericArgumentType2">ジェネリック型２</param>
		/// <param name="parameters">引数</param>
		public static bool TryInvokeGenericStatic<TResult>(Type type, out TResult result, string methodName, Type genericArgumentType1, Type genericArgumentType2, object[] parameters = null)
		{
			var parameterTypes = GetParameterTypes(parameters);
			var methodInfo = GetCachedMethodInfo(type, methodName, new[] { genericArgumentType1, genericArgumentType2 }, parameterTypes, _allStatic);

			result = default(TResult);
			if (methodInfo != null)
			{
				result = (TResult)methodInfo.Invoke(null, parameters);
			}

			return methodInfo != null;
		}

		/// <summary>
		///  式からメンバー名を取得する
		/// </summary>
		/// <typeparam name="T">オブジェクトのクラス型</typeparam>
		/// <param name="expression">メンバー名を取得する式</param>
		/// <returns>メンバー名</returns>
		public static string GetPropertyName<T>(System.Linq.Expressions.Expression<Func<T, object>> expression)
		{
			// A member access such as x => x.Name, when the member's type is already a reference
			// type.
			var memberAccess = expression.Body as System.Linq.Expressions.MemberExpression;
			if (memberAccess != null && memberAccess.Member != null)
			{
				var propertyName = memberAccess.Member.Name;
				if (!string.IsNullOrEmpty(propertyName))
				{
					return propertyName;
				}
			}

			// A method call such as x => x.GetValue() yields the method name, even though this is
			// named after properties.
			var methodCall = expression.Body as System.Linq.Expressions.MethodCallExpression;
			if (methodCall != null && methodCall.Method != null)
			{
				var methodName = methodCall.Method.Name;
				if (!string.IsNullOrEmpty(methodName))
				{
					return methodName;
				}
			}

			// A value-type member is boxed to fit Func<T, object>, so the body is a Convert node
			// wrapping the member access.
			var unaryExpression = expression.Body as System.Linq.Expressions.UnaryExpression;
			if (unaryExpression != null)
			{
				var unaryMemberAccess = unaryExpression.Operand as System.Linq.Expressions.MemberExpression;
				if (unaryMemberAccess != null && unaryMemberAccess.Member != null)
				{
					var propertyName = unaryMemberAccess.Member.Name;
					if (!string.IsNullOrEmpty(propertyName))
					{
						return propertyName;
					}
				}
			}

			// 対象が見つからない場合は例外
			throw new NotSupportedException();
		}

		/// <summary>
		///  式からMemberInfoを取得する
		/// </summary>
		/// <typeparam name="T">オブジェクトのクラス型</typeparam>
		/// <param name="expression">MemberInfoを取得する式</param>
		/// <returns>MemberInfo</returns>
		public static MemberInfo GetMemberInfo<T>(System.Linq.Expressions.Expression<Func<T, object>> expression)
		{
			// Single throws when the name matches no instance member or more than one, for example
			// a method with overloads. Static members and members declared on base types as
			// private are not found.
			return typeof(T).GetMember(GetPropertyName(expression), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Single();
		}
		#endregion
		#region
		// 内部関数
		private static Type[] GetParameterTypes(object[] parameters = null)
		{
			// A null array is treated as no arguments, which selects the parameterless overload or
			// constructor.
			if (parameters == null)
			{
				return new Type[0];
			}

			var result = new Type[parameters.Length];
			for (int i = 0; i < result.Length; i++)
			{
				// Each argument's runtime type decides which overload or constructor matches. A
				// null argument has no runtime type; it is kept as null and matches any parameter
				// that can hold null.
				result[i] = parameters[i] == null ? null : parameters[i].GetType();
			}
			return result;
		}

		private static bool TryGetStaticFieldValueCore<TField>(out TField result, Type type, string fieldName)
		{
			result = default(TField);

			// 引数で渡されたクラスの型から再帰的に対象のフィールドを取得
			var fieldInfo = GetCachedMemberInfo(type, fieldName, _allStatic, (typeToCheck_) => typeToCheck_.GetField(fieldName, _allStatic));
			if (fieldInfo == null)
			{
				// 対象のフィールドがみつからなければ失敗
				return false;
			}

			// 対象のフィールドから値を取得して返す
			result = (TField)fieldInfo.GetValue(null);
			return true;
		}

		private static bool TryGetFieldValueCore<TField>(out TField result, object instance, string fieldName)
		{
			result = default(TField);

			// 引数で渡されたインスタンスが継承するフィールドの型情報から再帰的に対象のフィールドのクラス情報を取得
			var fieldInfo = GetCachedMemberInfo(instance.GetType(), fieldName, _allInstance, (typeToCheck_) => typeToCheck_.GetField(fieldName, _allInstance));
			if (fieldInfo == null)
			{
				// 対象のフィールドがみつからなければ失敗
				return false;
			}

			// 対象のフィールドから値を取得して返す
			result = (TField)fieldInfo.GetValue(instance);
			return true;
		}

		private static bool TryGetStaticPropertyValueCore<TProperty>(out TProperty result, Type type, string propertyName)
		{
			result = default(TProperty);

			// 引数で渡されたクラスの型から再帰的に対象のプロパティを取得
			var propertyInfo = GetCachedMemberInfo(type, propertyName, _allStatic, (typeToCheck_) => typeToCheck_.GetProperty(propertyName, _allStatic));

			if (propertyInfo == null)
			{
				// 対象のプロパティがみつからなければ失敗
				return false;
			}

			// 対象のプロパティから値を取得して返す
			result = (TProperty)propertyInfo.GetValue(null, null);
			return true;
		}

		private static bool TryGetPropertyValueCore<TProperty>(out TProperty result, object instance, string propertyName)
		{
			result = default(TProperty);

			// 引数で渡されたインスタンスが継承するプロパティの型情報から再帰的に対象のプロパティのクラス情報を取得
			var propertyInfo = GetCachedMemberInfo(instance.GetType(), propertyName, _allInstance, (typeToCheck_) => typeToCheck_.GetProperty(propertyName, _allInstance));

			if (propertyInfo == null)
			{
				// 対象のプロパティがみつからなければ失敗
				return false;
			}

			// 対象のプロパティから値を取得して返す
			result = (TProperty)propertyInfo.GetValue(instance, null);
			return true;
		}

		private static bool TrySetPropertyValueCore(object instance, string propertyName, object newValue)
		{
			// プロパティの型情報から再帰的に対象のプロパティのクラス情報を取得
			var propertyInfo = GetCachedMemberInfo(instance.GetType(), propertyName, _allInstance, (typeToCheck_) => typeToCheck_.GetProperty(propertyName, _allInstance));

			// A read-only property is reported the same way as a missing one, so SetPropertyValue
			// throws MissingFieldException for both.
			if (propertyInfo == null || !propertyInfo.CanWrite)
			{
				// 対象のプロパティがみつからないか書き込めなければ失敗
				return false;
			}

			// プロパティに値を設定
			propertyInfo.SetValue(instance, newValue, null);
			return true;
		}


		// リフレクション時に使用したConstructorInfoをキャッシュに保存し、返す
		private static ConstructorInfo GetCachedConstructorInfo(Type type, Type[] parameterTypes, BindingFlags flags)
		{
			// キーを求める
			// The key holds the type, flags and parameter types themselves (nested tuples compare
			// them item by item), so only the same lookup shares an entry. The order matters: the
			// same parameter types in a different order give a different key.
			object key = Tuple.Create(type, flags, parameterTypes.Length);
			foreach (var parameterType in parameterTypes)
			{
				key = Tuple.Create(key, parameterType);
			}

			// A miss is stored as null too, so a constructor that is not found is never looked up
			// again for that key.
			// GetConstructor takes no null type, so with a null argument the constructors are matched
			// one by one, like methods.
			return _cachedConstructorInfoDictionary.AddOrUpdate(key, (key_) => parameterTypes.Contains(null)
				? type.GetConstructors(flags).FirstOrDefault(constructor_ => constructor_.GetParameters().Length == parameterTypes.Length && constructor_.GetParameters().Select((parameter_, i_) => IsAssignable(parameter_.ParameterType, parameterTypes[i_])).All(isMatch_ => isMatch_))
				: type.GetConstructor(flags, null, parameterTypes, null), (key_, value_) => value_);
		}

		// リフレクション時に使用したXXXInfo(MethodInfo, PropertyInfo, FieldInfoなど)をキャッシュに保存し、返す
		private static TMemberInfo GetCachedMemberInfo<TMemberInfo>(Type type, string propertyName, BindingFlags flags, Func<Type, TMemberInfo> getMemberInfoFunction)
			where TMemberInfo : MemberInfo
		{
			// キーを求める
			var key = Tuple.Create(type, propertyName, flags);

			// Member infos are kept in one inner dictionary per requested info type, so a
			// FieldInfo and a PropertyInfo with the same name, type and flags get separate
			// entries.
			var memberDictionary = _cachedMemberInfoDictionary.AddOrUpdate(typeof(TMemberInfo), (key_) => new ConcurrentDictionary<object, object>(), (key_, value_) => value_);
			// The cast succeeds because every entry in this inner dictionary was produced by a
			// function returning TMemberInfo. A null result (member not found) is cached as well.
			return (TMemberInfo)memberDictionary.AddOrUpdate(key, (key_) => GetMemberInfo(type, getMemberInfoFunction), (key_, value_) => value_);
		}

		// リフレクション時に使用したXXXInfo(MethodInfo, PropertyInfo, FieldInfoなど)を返す
		private static TMemberInfo GetMemberInfo<TMemberInfo>(Type type, Func<Type, TMemberInfo> getMemberInfoFunction)
			where TMemberInfo : MemberInfo
		{
			// 引数で渡されたクラスの型から再帰的に対象のクラスのクラス情報を取得
			for (var typeToCheck = type; typeToCheck != null; typeToCheck = typeToCheck.BaseType)
			{
				// 要素の型情報からメンバーのクラス情報を取得し、見つかったら返す
				var memberInfo = getMemberInfoFunction.Invoke(typeToCheck);
				if (memberInfo != null)
				{
					return memberInfo;
				}
			}

			return null;
		}

		// リフレクション時に使用したMethodInfoをキャッシュに保存し、返す
		private static MethodInfo GetCachedMethodInfo(Type type, string methodName, Type[] genericTypeArguments, Type[] parameterTypes, BindingFlags flags)
		{
			// キーを求める (the inputs themselves, as for constructors)
			object key = Tuple.Create(type, methodName, flags, genericTypeArguments.Length);
			foreach (var genericTypeArgument in genericTypeArguments)
			{
				key = Tuple.Create(key, genericTypeArgument);
			}
			foreach (var parameterType in parameterTypes)
			{
				key = Tuple.Create(key, parameterType);
			}

			// The first result is kept for good, including null when no method matches.
			// AddOrUpdate may run the factory more than once under contention, but only one result
			// is stored.
			return _cachedMethodInfoDictionary.AddOrUpdate(
				key,
				(key_) => GetMethodInfo(type, methodName, genericTypeArguments, parameterTypes, flags),
				(key_, value_) => value_);
		}

		// リフレクション時に使用したMethodInfoを返す
		private static MethodInfo GetMethodInfo(Type type, string methodName, Type[] genericTypeArguments, Type[] parameterTypes, BindingFlags flags)
		{
			// Every overload with the given name is tried in declaration order, and the first one
			// whose parameters accept the argument types is returned. With several compatible
			// overloads the choice depends on that order, not on the closest match.
			foreach (var methodInfo in type.GetMethods(flags).Where(method_ => method_.Name == methodName))
			{
				var methodInfoToCheck = methodInfo;
				// A generic definition is only closed when type arguments were given.
				// MakeGenericMethod throws ArgumentException if the count or the constraints do
				// not fit; such an overload is skipped.
				if (methodInfoToCheck.IsGenericMethodDefinition && genericTypeArguments.Any())
				{
					// ジェネリックメソッドは構築しないと利用できない
					try
					{
						methodInfoToCheck = methodInfoToCheck.MakeGenericMethod(genericTypeArguments);
					}
					catch (ArgumentException)
					{
						continue;
					}
				}

				var parameters = methodInfoToCheck.GetParameters();
				// Parameters are matched only by count and by assignability from the runtime types
				// of the arguments. Optional parameters and params arrays therefore need every
				// argument passed explicitly.
				if (parameterTypes.Length == parameters.Length)
				{
					bool isMatch = true;
					for (int i = 0; i < parameterTypes.Length; i++)
					{
						// For example, an argument of runtime type string matches a parameter
						// declared as object or string, but an int argument does not match a long
						// parameter.
						if (!IsAssignable(parameters[i].ParameterType, parameterTypes[i]))
						{
							isMatch = false;
							break;
						}
					}

					if (isMatch)
					{
						return methodInfoToCheck;
					}
				}
			}

			return null;
		}

		// パラメーターの型に引数の型を渡せるか判定する (null: a null argument, which fits a reference type or Nullable<T>)
		private static bool IsAssignable(Type parameterType, Type argumentType)
		{
			return argumentType == null ? !parameterType.IsValueType || Nullable.GetUnderlyingType(parameterType) != null : parameterType.IsAssignableFrom(argumentType);
		}
		#endregion
	}
}
