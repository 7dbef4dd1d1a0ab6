/*
 * Exposes the ReflectionUtility helpers as extension methods, so reflection calls read as members
 * of an object or of a Type. Every method forwards its arguments unchanged, in the same order, to
 * the ReflectionUtility member of the same name and returns that member's result. No state is kept
 * here, and all lookup, conversion and error handling happen in ReflectionUtility. Methods on a
 * Type receiver target static members, constructors and type checks, while those on an object
 * receiver target instance members. Member names are passed as strings, and the Try forms take
 * their out value before that name.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace SYRIVO.Helper.Reflection {

    /// <summary>
    /// Once this namespace is imported, the extensions on Object appear on every expression,
    /// including strings and boxed numbers.
    /// </summary>
    public static class ReflectionExtensions {

        /// <summary>
        /// The parameters array defaults to null and reaches ReflectionUtility as null, not as an
        /// empty array.
        /// </summary>
        public static Object CreateInstance( this Type type, object[] parameters = null ) {
            return ReflectionUtility.CreateInstance( type, parameters );
        }

        /// <summary>
        /// Like the generic overload below, this one returns ReflectionUtility's bool success flag
        /// as it comes back.
        /// </summary>
        public static bool TryCreateInstance( this Type type, out Object instance, object[] parameters = null ) {
            return ReflectionUtility.TryCreateInstance( type, out instance, parameters );
        }

        /// <summary>
        /// The class constraint rules out value types as TObject, so a struct has to be created
        /// through the non-generic overload above and unboxed by the caller.
        /// </summary>
        public static TObject CreateInstance<TObject>( this Type type, object[] parameters = null ) where TObject : class {
            return ReflectionUtility.CreateInstance<TObject>( type, parameters );
        }

        /// <summary>
        /// No type argument is written in the call because an out argument needs an exact type
        /// match, so the compiler infers the utility method's type argument as TObject from
        /// instance.
        /// </summary>
        public static bool TryCreateInstance<TObject>( this Type type, out TObject instance, object[] parameters = null ) where TObject : class {
            return ReflectionUtility.TryCreateInstance( type, out instance, parameters );
        }

        /// <summary>
        /// TField appears only in the return type, so it cannot be inferred and callers must write
        /// it, as in type.GetStaticFieldValue&lt;int&gt;("Count").
        /// </summary>
        public static TField GetStaticFieldValue<TField>( this Type type, string fieldName ) {
            return ReflectionUtility.GetStaticFieldValue<TField>( type, fieldName );
        }

        public static TField GetStaticFieldValueOrDefault<TField>( this Type type, string fieldName ) {
            return ReflectionUtility.GetStaticFieldValueOrDefault<TField>( type, fieldName );
        }

        /// <summary>
        /// The out parameter comes before fieldName, unlike int.TryParse, so a call reads
        /// type.TryGetStaticFieldValue(out int v, "Count"); here TField is inferred from that out
        /// argument.
        /// </summary>
        public static bool TryGetStaticFieldValue<TField>( this Type type, out TField result, string fieldName ) {
            return ReflectionUtility.TryGetStaticFieldValue( type, out result, fieldName );
        }

        public static void SetStaticFieldValue( this Type type, string fieldName, object newValue ) {
            ReflectionUtility.SetStaticFieldValue( type, fieldName, newValue );
        }

        /// <summary>
        /// A value-type receiver is boxed to reach this Object parameter, so reads see a copy taken
        /// at the call.
        /// </summary>
        public static TField GetFieldValue<TField>( this Object instance, string fieldName ) {
            return ReflectionUtility.GetFieldValue<TField>( instance, fieldName );
        }

        public static TField GetFieldValueOrDefault<TField>( this Object instance, string fieldName ) {
            return ReflectionUtility.GetFieldValueOrDefault<TField>( instance, fieldName );
        }

        public static bool TryGetFieldValue<TField>( this Object instance, out TField result, string fieldName ) {
            return ReflectionUtility.TryGetFieldValue<TField>( instance, out result, fieldName );
        }

        /// <summary>
        /// A struct receiver is boxed before the call, so only the boxed copy can be changed and
        /// the caller's variable keeps its old field value.
        /// </summary>
        public static void SetFieldValue( this Object instance, string fieldName, Object newValue ) {
            ReflectionUtility.SetFieldValue( instance, fieldName, newValue );
        }

        /// <summary>
        /// The static property readers mirror the static field readers: TProperty must be written
        /// explicitly except in the Try form, where the out argument supplies it.
        /// </summary>
        public static TProperty GetStaticPropertyValue<TProperty>( this Type type, string propertyName ) {
            return ReflectionUtility.GetStaticPropertyValue<TProperty>( type, propertyName );
        }

        public static TProperty GetStaticPropertyValueOrDefault<TProperty>( this Type type, string propertyName ) {
            return ReflectionUtility.GetStaticPropertyValueOrDefault<TProperty>( type, propertyName );
        }

        public static bool TryGetStaticPropertyValue<TProperty>( this Type type, out TProperty result, string propertyName ) {
            return ReflectionUtility.TryGetStaticPropertyValue<TProperty>( type, out result, propertyName );
        }

        public static void SetStaticPropertyValue( this Type type, string propertyName, object newValue ) {
            ReflectionUtility.SetStaticPropertyValue( type, propertyName, newValue );
        }

        public static TProperty GetPropertyValue<TProperty>( this Object instance, string propertyName ) {
            return ReflectionUtility.GetPropertyValue<TProperty>( instance, propertyName );
        }

        public static TProperty GetPropertyValueOrDefault<TProperty>( this Object instance, string propertyName ) {
            return ReflectionUtility.GetPropertyValueOrDefault<TProperty>( instance, propertyName );
        }

        public static bool TryGetPropertyValue<TProperty>( this Object instance, out TProperty result, string propertyName ) {
            return ReflectionUtility.TryGetPropertyValue<TProperty>( instance, out result, propertyName );
        }

        /// <summary>
        /// As with SetFieldValue, a struct receiver is boxed first, so a property set lands on the
        /// copy and not on the caller's variable.
        /// </summary>
        public static void SetPropertyValue( this Object instance, string propertyName, Object newValue ) {
            ReflectionUtility.SetPropertyValue( instance, propertyName, newValue );
        }

        /// <summary>
        /// The returned flag is ReflectionUtility's result passed through untouched; nothing here
        /// checks the property or the value.
        /// </summary>
        public static bool TrySetPropertyValue( this Object instance, string propertyName, Object newValue ) {
            return ReflectionUtility.TrySetPropertyValue( instance, propertyName, newValue );
        }

        /// <summary>
        /// TClass is inferred from the static type of the receiver expression, so a variable typed
        /// as a base class or interface passes that type; the lookup still uses the runtime type of
        /// a non-null instance. A Type
        /// receiver binds to the non-generic overload below, because that overload is more
        /// specific.
        /// </summary>
        public static bool HasProperty<TClass>( this TClass instance, string propertyName ) {
            // instance is passed on even when null, so whether a null receiver is accepted is
            // decided by ReflectionUtility.
            return ReflectionUtility.HasProperty<TClass>( instance, propertyName );
        }

        /// <summary>
        /// A Type held in a variable declared as object cannot convert implicitly to Type, so that
        /// call binds to the generic overload with TClass set to object.
        /// </summary>
        public static bool HasProperty( this Type type, string propertyName ) {
            return ReflectionUtility.HasProperty( type, propertyName );
        }

        public static void Invoke( this Object instance, string methodName, object[] parameters = null ) {
            // The extension returns void, so any value the invoked method produces is dropped at
            // this level; Invoke<TResult> keeps it.
            ReflectionUtility.Invoke( instance, methodName, parameters );
        }

        public static bool TryInvoke( this Object instance, string methodName, object[] parameters = null ) {
            return ReflectionUtility.TryInvoke( instance, methodName, parameters );
        }

        /// <summary>
        /// TResult is used only as the return type, so it must be given explicitly;
        /// instance.Invoke("M") without a type argument binds to the void overload above instead.
        /// </summary>
        public static TResult Invoke<TResult>( this Object instance, string methodName, object[] parameters = null ) {
            return ReflectionUtility.Invoke<TResult>( instance, methodName, parameters );
        }

        public static bool TryInvoke<TResult>( this Object instance, out TResult result, string methodName, object[] parameters = null ) {
            // Here TResult is inferred from the out argument, so instance.TryInvoke(out string s,
            // "M") needs no type argument.
            return ReflectionUtility.TryInvoke<TResult>( instance, out result, methodName, parameters );
        }

        public static void InvokeStatic( this Type type, string methodName, object[] parameters = null ) {
            // Only the Type is forwarded, with no instance, so the method is looked up among
            // static members by ReflectionUtility.
            ReflectionUtility.InvokeStatic( type, methodName, parameters );
        }

        public static bool TryInvokeStatic( this Type type, string methodName, object[] parameters = null ) {
            return ReflectionUtility.TryInvokeStatic( type, methodName, parameters );
        }

        public static TResult InvokeStatic<TResult>( this Type type, string methodName, object[] parameters = null ) {
            // As with Invoke<TResult>, the result type must be written out, e.g.
            // type.InvokeStatic<int>("Parse", new object[] { "5" }).
            return ReflectionUtility.InvokeStatic<TResult>( type, methodName, parameters );
        }

        public static bool TryInvokeStatic<TResult>( this Type type, out TResult result, string methodName, object[] parameters = null ) {
            return ReflectionUtility.TryInvokeStatic( type, out result, methodName, parameters );
        }

        /// <summary>
        /// 调用实例的泛型方法，只有一个泛型参数
        /// </summary>
        public static void InvokeGeneric( this Object instance, string methodName, Type genericArgumentType, object[] parameters = null ) {
            // The compiler picks among these overloads by how many Type arguments come before the
            // optional array: instance.InvokeGeneric("M", typeof(int)) reaches this one, and
            // adding typeof(string) reaches the two-argument form.
            ReflectionUtility.InvokeGeneric( instance, methodName, genericArgumentType, parameters );
        }

        public static bool TryInvokeGeneric( this Object instance, string methodName, Type genericArgumentType, object[] parameters = null ) {
            // Same arguments as InvokeGeneric above, but ReflectionUtility's success flag is
            // returned to the caller.
            return ReflectionUtility.TryInvokeGeneric( instance, methodName, genericArgumentType, parameters );
        }

        /// <summary>
        /// 调用实例的泛型方法，有两个泛型参数
        /// </summary>
        public static void InvokeGeneric( this Object instance, string methodName, Type genericArgumentType1, Type genericArgumentType2, object[] parameters = null ) {
            // The two Type arguments are forwarded in order, so their positions must match the
            // order of the target method's generic parameters.
            ReflectionUtility.InvokeGeneric( instance, methodName, genericArgumentType1, genericArgumentType2, parameters );
        }

        public static bool TryInvokeGeneric( this Object instance, string methodName, Type genericArgumentType1, Type genericArgumentType2, object[] parameters = null ) {
            return ReflectionUtility.TryInvokeGeneric( instance, methodName, genericArgumentType1, genericArgumentType2, parameters );
        }

        /// <summary>
        /// 调用实例的泛型方法，只有一个泛型参数
        /// </summary>
        public static TResult InvokeGeneric<TResult>( this Object instance, string methodName, Type genericArgumentType, object[] parameters = null ) {
            // TResult is the return type of the invoked method and unrelated to
            // genericArgumentType; for example InvokeGeneric<string>("M", typeof(int)) asks for a
            // string back.
            return ReflectionUtility.InvokeGeneric<TResult>( instance, methodName, genericArgumentType, parameters );
        }

        public static bool TryInvokeGeneric<TResult>( this Object instance, out TResult result, string methodName, Type genericArgumentType, object[] parameters = null ) {
            // TResult is inferred from the out argument, while genericArgumentType still chooses
            // the generic argument.
            return ReflectionUtility.TryInvokeGeneric( instance, out result, methodName, genericArgumentType, parameters );
        }

        /// <summary>
        /// 调用实例的泛型方法，有两个泛型参数
        /// </summary>
        public static TResult InvokeGeneric<TResult>( this Object instance, string methodName, Type genericArgumentType1, Type genericArgumentType2, object[] parameters = null ) {
            return ReflectionUtility.InvokeGeneric<TResult>( instance, methodName, genericArgumentType1, genericArgumentType2, parameters );
        }

        public static bool TryInvokeGeneric<TResult>( this Object instance, out TResult result, string methodName, Type genericArgumentType1, Type genericArgumentType2, object[] parameters = null ) {
            return ReflectionUtility.TryInvokeGeneric( instance, out result, methodName, genericArgumentType1, genericArgumentType2, parameters );
        }

        /// <summary>
        /// 调用静态类型的泛型方法，只有一个泛型参数
        /// </summary>
        public static void InvokeGenericStatic( this Type type, string methodName, Type genericArgumentType, object[] parameters = null ) {
            // Static counterpart of InvokeGeneric: the Type receiver names the declaring type, and
            // genericArgumentType is passed separately.
            ReflectionUtility.InvokeGenericStatic( type, methodName, genericArgumentType, parameters );
        }

        public static bool TryInvokeGenericStatic( this Type type, string methodName, Type genericArgumentType, object[] parameters = null ) {
            return ReflectionUtility.TryInvokeGenericStatic( type, methodName, genericArgumentType, parameters );
        }

        /// <summary>
        /// 调用静态类型的泛型方法，有两个泛型参数
        /// </summary>
        public static void InvokeGenericStatic( this Type type, string methodName, Type genericArgumentType1, Type genericArgumentType2, object[] parameters = null ) {
            // As with the instance form, genericArgumentType1 and genericArgumentType2 are
            // forwarded in that order.
            ReflectionUtility.InvokeGenericStatic( type, methodName, genericArgumentType1, genericArgumentType2, parameters );
        }

        public static bool TryInvokeGenericStatic( this Type type, string methodName, Type genericArgumentType1, Type genericArgumentType2, object[] parameters = null ) {
            return ReflectionUtility.TryInvokeGenericStatic( type, methodName, genericArgumentType1, genericArgumentType2, parameters );
        }

        /// <summary>
        /// 调用静态类的泛型方法，只有一个泛型参数
        /// </summary>
        public static TResult InvokeGenericStatic<TResult>( this Type type, string methodName, Type genericArgumentType, object[] parameters = null ) {
            // TResult cannot be inferred here either and must be written explicitly.
            return ReflectionUtility.InvokeGenericStatic<TResult>( type, methodName, genericArgumentType, parameters );
        }

        public static bool TryInvokeGenericStatic<TResult>( this Type type, out TResult result, string methodName, Type genericArgumentType, object[] parameters = null ) {
            return ReflectionUtility.TryInvokeGenericStatic( type, out result, methodName, genericArgumentType, parameters );
        }

        /// <summary>
        /// 调用静态类的泛型方法，有两个泛型参数
        /// </summary>
        public static TResult InvokeGenericStatic<TResult>( this Type type, string methodName, Type genericArgumentType1, Type genericArgumentType2, object[] parameters = null ) {
            // Three types are in play: the receiver declaring the method, the two generic
            // arguments, and TResult for the returned value.
            return ReflectionUtility.InvokeGenericStatic<TResult>( type, methodName, genericArgumentType1, genericArgumentType2, parameters );
        }

        public static bool TryInvokeGenericStatic<TResult>( this Type type, out TResult result, string methodName, Type genericArgumentType1, Type genericArgumentType2, object[] parameters = null ) {
            return ReflectionUtility.TryInvokeGenericStatic( type, out result, methodName, genericArgumentType1, genericArgumentType2, parameters );
        }

        public static string GetPropertyName<T>( this T instance, Expression<Func<T, Object>> expression ) {
            // instance is never read and is not forwarded; it exists only so T is inferred from
            // the receiver, so person.GetPropertyName(p => p.Name) needs no type argument.
            return ReflectionUtility.GetPropertyName<T>( expression );
        }

        public static MemberInfo GetMemberInfo<T>( this T instance, Expression<Func<T, Object>> expression ) {
            // Because the lambda returns Object, a value-typed member such as p => p.Age is
            // compiled with its body wrapped in a Convert node, and ReflectionUtility receives it
            // in that form.
            return ReflectionUtility.GetMemberInfo<T>( expression );
        }
    }
}
