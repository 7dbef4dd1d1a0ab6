extern alias SyrivoHelper;

namespace SYRIVO.Helper.Reflection
{
    #region

    using System;
    using System.Linq.Expressions;
    using System.Reflection;

    using ReflectionUtility = SyrivoHelper::SYRIVO.Helper.Reflection.ReflectionUtility;

    #endregion

    /// <summary>
    /// Provides a class containing extensions to simplify reflection.
    /// </summary>
    public static class ReflectionExtensions
    {
        #region Methods

        /// <summary>
        /// Creates an instance of the base type using a matching constructor.
        /// </summary>
        /// <param name="type">The 'Type' extended member.</param>
        /// <param name="parameters">The parameters to use when formulating the instance.</param>
        /// <returns>Returns the created 'Object'.</returns>
        public static object CreateInstance(this Type type, object[] parameters = null)
        {
            // A null parameters array is passed on as null, not as an empty array. Constructor
            // selection for either case is decided in ReflectionUtility.
            return ReflectionUtility.CreateInstance(type, parameters);
        }

        /// <summary>
        /// Tries to create an instance of the base type using a matching constructor.
        /// </summary>
        /// <param name="type">The 'Type' extended member.</param>
        /// <param name="instance">The instance object.</param>
        /// <param name="parameters">The parameters to use when formulating the instance.</param>
        /// <returns>Returns a value indicating whether or not the creation instance was successful.</returns>
        public static bool TryCreateInstance(this Type type, out object instance, object[] parameters = null)
        {
            // C# requires the callee to assign instance, so it holds a value whenever this call
            // returns normally, whatever the outcome.
            return ReflectionUtility.TryCreateInstance(type, out instance, parameters);
        }

        /// <summary>
        /// Creates an instance of the specified object using a matching constructor.
        /// </summary>
        /// <typeparam name="TObject">The type of the object to return.</typeparam>
        /// <param name="type">The 'Type' extended member.</param>
        /// <param name="parameters">The parameters to use when formulating the instance.</param>
        /// <returns>Returns the created 'Object'.</returns>
        public static TObject CreateInstance<TObject>(this Type type, object[] parameters = null) where TObject : class
        {
            // TObject is limited to reference types, so value types cannot be requested through
            // this overload. Use the object-returning overload for them.
            return ReflectionUtility.CreateInstance<TObject>(type, parameters);
        }

        /// <summary>
        /// Tries to create an instance of the specified object using a matching constructor.
        /// </summary>
        /// <typeparam name="TObject">The type of the object to return.</typeparam>
        /// <param name="type">The 'Type' extended member.</param>
        /// <param name="instance">The instance object.</param>
        /// <param name="parameters">The parameters to use when formulating the instance.</param>
        /// <returns>Returns a value indicating whether or not the creation instance was successful.</returns>
        public static bool TryCreateInstance<TObject>(this Type type, out TObject instance, object[] parameters = null) where TObject : class
        {
            // The generic ReflectionUtility overload is chosen by inference from the out TObject
            // argument, and its bool result is returned unchanged.
            return ReflectionUtility.TryCreateInstance(type, out instance, parameters);
        }

        /// <summary>
        /// Gets the value of a specified static member field.
        /// </summary>
        /// <typeparam name="TField">The type of the member field to retrieve.</typeparam>
        /// <param name="type">The 'Type' extended member.</param>
        /// <param name="fieldName">The name of the given field.</param>
        /// <returns>The value of the member field.</returns>
        public static TField GetStaticFieldValue<TField>(this Type type, string fieldName)
        {
            // No instance is passed on, so the Type alone identifies where the field is looked up.
            return ReflectionUtility.GetStaticFieldValue<TField>(type, fieldName);
        }

        /// <summary>
        /// Retrieves the value of a specified static member field, if it exists; otherwise, sets the out parameter to the default value.
        /// </summary>
        /// <typeparam name="TField">The type of the member field to retrieve.</typeparam>
        /// <param name="type">The 'Type' extended member.</param>
        /// <param name="fieldName">The name of the given field.</param>
        /// <returns>The default value of the member field.</returns>
        public static TField GetStaticFieldValueOrDefault<TField>(this Type type, string fieldName)
        {
            // The return value carries no success flag. Use TryGetStaticFieldValue when a field
            // that holds the default must be told apart from a miss.
            return ReflectionUtility.GetStaticFieldValueOrDefault<TField>(type, fieldName);
        }

        /// <summary>
        /// Tries to get the value of a specified static member field, if it exists; otherwise, sets the out parameter to the default value.
        /// </summary>
        /// <typeparam name="TField">The type of the member field to retrieve.</typeparam>
        /// <param name="type">The 'Type' extended member.</param>
        /// <param name="result">The value of the returned static member field, otherwise the default value.</param>
        /// <param name="fieldName">The name of the given field.</param>
        /// <returns>Returns a value indicating whether retrieving the value was successful.</returns>
        public static bool TryGetStaticFieldValue<TField>(this Type type, out TField result, string fieldName)
        {
            // The out result comes before fieldName here, unlike in the non-Try overloads. Keep
            // call sites in this order.
            return ReflectionUtility.TryGetStaticFieldValue(type, out result, fieldName);
        }

        /// <summary>
        /// Sets the value of a specified static member field.
        /// </summary>
        /// <param name="type">The 'Type' extended member.</param>
        /// <param name="fieldName">The name of the static member field to set its value for.</param>
        /// <param name="newValue">The field's new value.</param>
        public static void SetStaticFieldValue(this Type type, string fieldName, object newValue)
        {
            // newValue is typed object, so a value-type argument is boxed on the way in.
            // Conversion to the field's type happens in ReflectionUtility.
            ReflectionUtility.SetStaticFieldValue(type, fieldName, newValue);
        }

        /// <summary>
        /// Gets the value of a specified member field, if it exists; otherwise, returns the default value.
        /// </summary>
        /// <typeparam name="TField">The type of the member field to retrieve.</typeparam>
        /// <param name="instance">The 'Object' extended member.</param>
        /// <param name="fieldName">The name of the member field to retrieve.</param>
        /// <returns>The value of the member field or the specified default value.</returns>
        public static TField GetFieldValue<TField>(this object instance, string fieldName)
        {
            // A struct receiver is boxed into a new object for this call, so the read comes from
            // that copy.
            return ReflectionUtility.GetFieldValue<TField>(instance, fieldName);
        }

        /// <summary>
        /// Gets the value of a specified member field, if it exists; otherwise, returns the default value.
        /// </summary>
        /// <typeparam name="TField">The type of the member field to retrieve.</typeparam>
        /// <param name="instance">The 'Object' extended member.</param>
        /// <param name="fieldName">The name of the member field to retrieve.</param>
        /// <returns>The value of the member field or the specified default value.</returns>
        public static TField GetFieldValueOrDefault<TField>(this object instance, string fieldName)
        {
            // This forwards to the OrDefault getter rather than the plain one. How each reports a
            // missing field is decided in ReflectionUtility.
            return ReflectionUtility.GetFieldValueOrDefault<TField>(instance, fieldName);
        }

        /// <summary>
        /// Tries to get the value of a specified member field, if it exists; otherwise, sets the out parameter to the default value.
        /// </summary>
        /// <typeparam name="TField">The type of the member field to retrieve.</typeparam>
        /// <param name="instance">The 'Object' extended member.</param>
        /// <param name="result">The result found in the property or the given default value if the property was not found.</param>
        /// <param name="fieldName">The name of the member field to retrieve.</param>
        /// <returns>Returns a value indicating whether or not the retrieval process was completed successfully.</returns>
        public static bool TryGetFieldValue<TField>(this object instance, out TField result, string fieldName)
        {
            // The out result precedes fieldName. C# requires it to be assigned before a normal
            // return, so it always holds a value afterwards.
            return ReflectionUtility.TryGetFieldValue(instance, out result, fieldName);
        }

        /// <summary>
        /// Sets the value of a specified member field.
        /// </summary>
        /// <param name="instance">The 'Object' extended member.</param>
        /// <param name="fieldName">The name of the member field to set its value for.</param>
        /// <param name="newValue">The field's new value.</param>
        public static void SetFieldValue(this object instance, string fieldName, object newValue)
        {
            // A struct receiver is boxed into a new object for this call. Any change lands on that
            // copy, and the caller's own variable keeps its old field value.
            ReflectionUtility.SetFieldValue(instance, fieldName, newValue);
        }

        /// <summary>
        /// Gets the value of a specified static member property.
        /// </summary>
        /// <typeparam name="TProperty">The type of the member property to retrieve.</typeparam>
        /// <param name="type">The 'Type' extended member.</param>
        /// <param name="propertyName">The name of the given property.</param>
        /// <returns>The value of the member property.</returns>
        public static TProperty GetStaticPropertyValue<TProperty>(this Type type, string propertyName)
        {
            // Only the Type is passed on, so the property is looked up without any instance.
            return ReflectionUtility.GetStaticPropertyValue<TProperty>(type, propertyName);
        }

        /// <summary>
        /// Retrieves the value of a specified static member property, if it exists; otherwise, sets the out parameter to the default value.
        /// </summary>
        /// <typeparam name="TProperty">The type of the member property to retrieve.</typeparam>
        /// <param name="type">The 'Type' extended member.</param>
        /// <param name="propertyName">The name of the given property.</param>
        /// <returns>The default value of the member property.</returns>
        public static TProperty GetStaticPropertyValueOrDefault<TProperty>(this Type type, string propertyName)
        {
            // There is no success flag. A property whose value is the default looks the same as a
            // miss, so use TryGetStaticPropertyValue when that matters.
            return ReflectionUtility.GetStaticPropertyValueOrDefault<TProperty>(type, propertyName);
        }

        /// <summary>
        /// Tries to get the value of a specified static member property, if it exists; otherwise, sets the out parameter to the default value.
        /// </summary>
        /// <typeparam name="TProperty">The type of the member property to retrieve.</typeparam>
        /// <param name="type">The 'Type' extended member.</param>
        /// <param name="result">The value of the returned static member property; otherwise, the default value.</param>
        /// <param name="propertyName">The name of the given property.</param>
        /// <returns>Returns a value indicating whether the retrieving was successful.</returns>
        public static bool TryGetStaticPropertyValue<TProperty>(this Type type, out TProperty result, string propertyName)
        {
            // The out result sits before propertyName, matching the other Try overloads rather
            // than the plain getters.
            return ReflectionUtility.TryGetStaticPropertyValue(type, out result, propertyName);
        }

        /// <summary>
        /// Sets the value of a specified static member property.
        /// </summary>
        /// <param name="type">The 'Type' extended member.</param>
        /// <param name="propertyName">The name of the static member property to set its value for.</param>
        /// <param name="newValue">The property's new value.</param>
        public static void SetStaticPropertyValue(this Type type, string propertyName, object newValue)
        {
            // newValue is passed as object, so value types are boxed. Matching it to the
            // property's type happens in ReflectionUtility.
            ReflectionUtility.SetStaticPropertyValue(type, propertyName, newValue);
        }

        /// <summary>
        /// Gets the value of a specified member property, if it exists; otherwise, returns the default value.
        /// </summary>
        /// <typeparam name="TProperty">The type of the member property to retrieve.</typeparam>
        /// <param name="instance">The 'Object' extended member.</param>
        /// <param name="propertyName">The name of the member property to retrieve.</param>
        /// <returns>The value of the member property or the specified default value.</returns>
        public static TProperty GetPropertyValue<TProperty>(this object instance, string propertyName)
        {
            // A struct receiver is boxed before this call, so the getter runs against a copy of
            // the caller's value.
            return ReflectionUtility.GetPropertyValue<TProperty>(instance, propertyName);
        }

        /// <summary>
        /// Gets the value of a specified member property, if it exists; otherwise, returns the default value.
        /// </summary>
        /// <typeparam name="TProperty">The type of the member property to retrieve.</typeparam>
        /// <param name="instance">The 'Object' extended member.</param>
        /// <param name="propertyName">The name of the member property to retrieve.</param>
        /// <returns>The value of the member property or the specified default value.</returns>
        public static TProperty GetPropertyValueOrDefault<TProperty>(this object instance, string propertyName)
        {
            // This forwards to the OrDefault variant. Its handling of a missing property is
            // decided in ReflectionUtility, not here.
            return ReflectionUtility.GetPropertyValueOrDefault<TProperty>(instance, propertyName);
        }

        /// <summary>
        /// Tries to get the value of a specified member property, if it exists; otherwise, sets the out parameter to the default value.
        /// </summary>
        /// <typeparam name="TProperty">The type of the member property to retrieve.</typeparam>
        /// <param name="instance">The 'Object' extended member.</param>
        /// <param name="result">The result found in the property or the given default value if the property was not found.</param>
        /// <param name="propertyName">The name of the member property to retrieve.</param>
        /// <returns>Returns a value indicating whether or not the retrieval process was completed successfully.</returns>
        public static bool TryGetPropertyValue<TProperty>(this object instance, out TProperty result, string propertyName)
        {
            // result is an out parameter, so it is always assigned on a normal return, whether the
            // flag is true or false.
            return ReflectionUtility.TryGetPropertyValue(instance, out result, propertyName);
        }

        /// <summary>
        /// Sets the value of a specified member property.
        /// </summary>
        /// <param name="instance">The 'Object' extended member.</param>
        /// <param name="propertyName">The name of the property to set its value for.</param>
        /// <param name="newValue">The property's new value.</param>
        public static void SetPropertyValue(this object instance, string propertyName, object newValue)
        {
            // A struct receiver is boxed into a new object. The setter can only change that copy,
            // never the caller's variable.
            ReflectionUtility.SetPropertyValue(instance, propertyName, newValue);
        }

        /// <summary>
        /// Tries to set the value of a specified member property.
        /// </summary>
        /// <param name="instance">The 'Object' extended member.</param>
        /// <param name="propertyName">The name of the property to set its value for.</param>
        /// <param name="newValue">The property's new value.</param>
        public static bool TrySetPropertyValue(this object instance, string propertyName, object newValue)
        {
            // ReflectionUtility's success flag is returned unchanged. The new value travels as
            // object either way.
            return ReflectionUtility.TrySetPropertyValue(instance, propertyName, newValue);
        }

        /// <summary>
        /// Checks if object has a property.
        /// </summary>
        /// <param name="instance">The 'TClass' extended member.</param>
        /// <param name="propertyName">Name of needed property.</param>
        /// <returns>True if object has this property, otherwise - False.</returns>  
        /// <typeparam name="TClass">Type of object.</typeparam>
        public static bool HasProperty<TClass>(this TClass instance, string propertyName)
        {
            // TClass has no constraint, so a struct instance reaches ReflectionUtility typed as
            // TClass, without the boxing the object-based overloads cause.
            return ReflectionUtility.HasProperty<TClass>(instance, propertyName);
        }

        /// <summary>
        /// Checks if object has a property.
        /// </summary>
        /// <param name="type">The 'Type' extended member.</param>
        /// <param name="propertyName">Name of needed property.</param>
        /// <returns>True if object has this property, otherwise - False.</returns>
        public static bool HasProperty(this Type type, string propertyName)
        {
            // This takes a Type rather than an instance, so it can be asked before any object
            // exists.
            return ReflectionUtility.HasProperty(type, propertyName);
        }

        /// <summary>
        /// Invokes the specified named method where the resulting type of the method call is void.
        /// </summary>
        /// <param name="instance">The 'Object' extended member.</param>
        /// <param name="methodName">The specified name.</param>
        /// <param name="parameters">The parameters to pass to the called method.</param>
        public static void Invoke(this object instance, string methodName, object[] parameters = null)
        {
            // parameters is a plain object[], not params. A string[] converts to object[] by array
            // covariance, so passing one supplies each element as a separate argument.
            ReflectionUtility.Invoke(instance, methodName, parameters);
        }

        /// <summary>
        /// Tries to invoke the specified named method where the resulting type from the invoking this method call is void.
        /// </summary>
        /// <param name="instance">The 'Object' extended member.</param>
        /// <param name="methodName">The specified name.</param>
        /// <param name="parameters">The parameters to pass to the called method.</param>
        /// <returns>A value indicating whether the invoking worked or not.</returns>
        public static bool TryInvoke(this object instance, string methodName, object[] parameters = null)
        {
            // The bool comes straight from ReflectionUtility. A null parameters array is forwarded
            // as null.
            return ReflectionUtility.TryInvoke(instance, methodName, parameters);
        }

        /// <summary>
        /// Invokes the specified named method.
        /// </summary>
        /// <typeparam name="TResult">The type of the result from invoking the method call.</typeparam>
        /// <param name="instance">The 'Object' extended member.</param>
        /// <param name="methodName">The specified name.</param>
        /// <param name="parameters">The parameters to pass to the called method.</param>
        /// <returns>The return value of the invoked method.</returns>
        public static TResult Invoke<TResult>(this object instance, string methodName, object[] parameters = null)
        {
            // TResult appears in no argument, so it can never be inferred and must always be
            // written explicitly.
            return ReflectionUtility.Invoke<TResult>(instance, methodName, parameters);
        }

        /// <summary>
        /// Tries to invoke the specified named method.
        /// </summary>
        /// <typeparam name="TResult">The type of the result from invoking the method call.</typeparam>
        /// <param name="instance">The 'Object' extended member.</param>
        /// <param name="result">The value of the invoked method or the default value of type TResult.</param>
        /// <param name="methodName">The specified name.</param>
        /// <param name="parameters">The parameters to pass to the called method.</param>
        /// <returns>A value indicating whether the invoking worked or not.</returns>
        public static bool TryInvoke<TResult>(this object instance, out TResult result, string methodName, object[] parameters = null)
        {
            // TResult is inferred from the out variable here. An out variable of another type
            // selects a different TResult instead of failing to compile.
            return ReflectionUtility.TryInvoke(instance, out result, methodName, parameters);
        }

        /// <summary>
        /// Invokes the specified static named method where the resulting type from the invoking the method call is void.
        /// </summary>
        /// <param name="type">The 'Type' extended member.</param>
        /// <param name="methodName">The specified name.</param>
        /// <param name="parameters">The parameters to pass to the called method.</param>
        public static void InvokeStatic(this Type type, string methodName, object[] parameters = null)
        {
            // The method is resolved on the Type alone, and no receiver object is passed on.
            ReflectionUtility.InvokeStatic(type, methodName, parameters);
        }

        /// <summary>
        /// Attempts to invoke the specified static named method where the resulting type from the invoking the method call is void.
        /// </summary>
        /// <param name="type">The 'Type' extended member.</param>
        /// <param name="methodName">The specified name.</param>
        /// <param name="parameters">The parameters to pass to the called method.</param>
        /// <returns>A value indicating whether the invoking worked or not.</returns>
        public static bool TryInvokeStatic(this Type type, string methodName, object[] parameters = null)
        {
            // The success flag is returned unchanged from ReflectionUtility. parameters defaults
            // to null and is forwarded as such.
            return ReflectionUtility.TryInvokeStatic(type, methodName, parameters);
        }

        /// <summary>
        /// Invokes the specified static named method.
        /// </summary>
        /// <typeparam name="TResult">The type of the result from invoking the method call.</typeparam>
        /// <param name="type">The 'Type' extended member.</param>
        /// <param name="methodName">The specified name.</param>
        /// <param name="parameters">The parameters to pass to the called method.</param>
        /// <returns>The return value of the invoked method.</returns>
        public static TResult InvokeStatic<TResult>(this Type type, string methodName, object[] parameters = null)
        {
            // As with Invoke<TResult>, TResult cannot be inferred from the arguments and must be
            // stated at the call site.
            return ReflectionUtility.InvokeStatic<TResult>(type, methodName, parameters);
        }

        /// <summary>
        /// Attempts to invoke the specified static named method.
        /// </summary>
        /// <typeparam name="TResult">The type of the result from invoking the method call.</typeparam>
        /// <param name="type">The 'Type' extended member.</param>
        /// <param name="result">The value of the invoked method or the default value of type TResult.</param>
        /// <param name="methodName">The specified name.</param>
        /// <param name="parameters">The parameters to pass to the called method.</param>
        /// <returns>A value indicating whether the invoking worked or not.</returns>
        public static bool TryInvokeStatic<TResult>(this Type type, out TResult result, string methodName, object[] parameters = null)
        {
            // TResult is inferred from the out argument, and result is always assigned on a normal
            // return.
            return ReflectionUtility.TryInvokeStatic(type, out result, methodName, parameters);
        }

        /// <summary>
        /// Invokes the specified named method where the resulting type of the method call is void and the method has a single generic argument type.
        /// </summary>
        /// <param name="instance">The 'Object' extended member.</param>
        /// <param name="methodName">The specified name.</param>
        /// <param name="genericArgumentType">The generic argument type of the called method.</param>
        /// <param name="parameters">The parameters to pass to the called method.</param>
        public static void InvokeGeneric(this object instance, string methodName, Type genericArgumentType, object[] parameters = null)
        {
            // A literal null as the fourth argument binds to parameters in this one-Type overload,
            // not to a second Type. C# prefers the candidate that needs no default substituted.
            ReflectionUtility.InvokeGeneric(instance, methodName, genericArgumentType, parameters);
        }

        /// <summary>
        /// Attempts to invoke the specified named method where the resulting type of the method call is void and the method has a single generic argument type.
        /// </summary>
        /// <param name="instance">The 'Object' extended member.</param>
        /// <param name="methodName">The specified name.</param>
        /// <param name="genericArgumentType">The generic argument type of the called method.</param>
        /// <param name="parameters">The parameters to pass to the called method.</param>
        /// <returns>A value indicating whether the invoking worked or not.</returns>
        public static bool TryInvokeGeneric(this object instance, string methodName, Type genericArgumentType, object[] parameters = null)
        {
            // Only a single generic argument Type is forwarded. Methods with two type parameters
            // need the two-Type overload.
            return ReflectionUtility.TryInvokeGeneric(instance, methodName, genericArgumentType, parameters);
        }

        /// <summary>
        /// Invokes the specified named method where the resulting type of the method call is void and the method has two generic argument types.
        /// </summary>
        /// <param name="instance">The 'Object' extended member.</param>
        /// <param name="methodName">The specified name.</param>
        /// <param name="genericArgumentType1">The first generic argument type of the called method.</param>
        /// <param name="genericArgumentType2">The second generic argument type of the called method.</param>
        /// <param name="parameters">The parameters to pass to the called method.</param>
        public static void InvokeGeneric(
            this object instance, string methodName, Type genericArgumentType1, Type genericArgumentType2, object[] parameters = null)
        {
            // The two Types are passed on in the order given, so swapping them changes what is
            // invoked.
            ReflectionUtility.InvokeGeneric(instance, methodName, genericArgumentType1, genericArgumentType2, parameters);
        }

        /// <summary>
        /// Attempts to invoke the specified named method where the resulting type of the method call is void and the method has two generic argument types.
        /// </summary>
        /// <param name="instance">The 'Object' extended member.</param>
        /// <param name="methodName">The specified name.</param>
        /// <param name="genericArgumentType1">The first generic argument type of the called method.</param>
        /// <param name="genericArgumentType2">The second generic argument type of the called method.</param>
        /// <param name="parameters">The parameters to pass to the called method.</param>
        /// <returns>A value indicating whether the invoking worked or not.</returns>
        public static bool TryInvokeGeneric(
            this object instance, string methodName, Type genericArgumentType1, Type genericArgumentType2, object[] parameters = null)
        {
            // The order of the two Types is kept as given, and the success flag is returned
            // unchanged.
            return ReflectionUtility.TryInvokeGeneric(instance, methodName, genericArgumentType1, genericArgumentType2, parameters);
        }

        /// <summary>
        /// Invokes the specified named method and the method has a single generic argument type.
        /// </summary>
        /// <typeparam name="TResult">The type of the result from invoking the method call.</typeparam>
        /// <param name="instance">The 'Object' extended member.</param>
        /// <param name="methodName">The specified name.</param>
        /// <param name="genericArgumentType">The generic argument type of the called method.</param>
        /// <param name="parameters">The parameters to pass to the called method.</param>
        /// <returns>The return value of the invoked method.</returns>
        public static TResult InvokeGeneric<TResult>(this object instance, string methodName, Type genericArgumentType, object[] parameters = null)
        {
            // TResult must be written explicitly. The single generic argument is a runtime Type,
            // separate from TResult.
            return ReflectionUtility.InvokeGeneric<TResult>(instance, methodName, genericArgumentType, parameters);
        }

        /// <summary>
        /// Attempts to invoke the specified named method and the method has a single generic argument type.
        /// </summary>
        /// <typeparam name="TResult">The type of the result from invoking the method call.</typeparam>
        /// <param name="instance">The 'Object' extended member.</param>
        /// <param name="result">The value of the invoked method or the default value of type TResult.</param>
        /// <param name="methodName">The specified name.</param>
        /// <param name="genericArgumentType">The generic argument type of the called method.</param>
        /// <param name="parameters">The parameters to pass to the called method.</param>
        /// <returns>A value indicating whether the invoking worked or not.</returns>
        public static bool TryInvokeGeneric<TResult>(this object instance, out TResult result, string methodName, Type genericArgumentType, object[] parameters = null)
        {
            // TResult is inferred from the out argument, while the method's own type argument
            // comes from genericArgumentType at run time.
            return ReflectionUtility.TryInvokeGeneric(instance, out result, methodName, genericArgumentType, parameters);
        }

        /// <summary>
        /// Invokes the specified named method and the method has two generic argument types.
        /// </summary>
        /// <typeparam name="TResult">The type of the result from invoking the method call.</typeparam>
        /// <param name="instance">The 'Object' extended member.</param>
        /// <param name="methodName">The specified name.</param>
        /// <param name="genericArgumentType1">The first generic argument type of the called method.</param>
        /// <param name="genericArgumentType2">The second generic argument type of the called method.</param>
        /// <param name="parameters">The parameters to pass to the called method.</param>
        /// <returns>The return value of the invoked method.</returns>
        public static TResult InvokeGeneric<TResult>(
            this object instance, string methodName, Type genericArgumentType1, Type genericArgumentType2, object[] parameters = null)
        {
            // TResult is explicit, and the two runtime Types are forwarded in the order given.
            return ReflectionUtility.InvokeGeneric<TResult>(instance, methodName, genericArgumentType1, genericArgumentType2, parameters);
        }

        /// <summary>
        /// Attempts to invoke the specified named method and the method has two generic argument types.
        /// </summary>
        /// <typeparam name="TResult">The type of the result from invoking the method call.</typeparam>
        /// <param name="instance">The 'Object' extended member.</param>
        /// <param name="result">The value of the invoked method or the default value of type TResult.</param>
        /// <param name="methodName">The specified name.</param>
        /// <param name="genericArgumentType1">The first generic argument type of the called method.</param>
        /// <param name="genericArgumentType2">The second generic argument type of the called method.</param>
        /// <param name="parameters">The parameters to pass to the called method.</param>
        /// <returns>A value indicating whether the invoking worked or not.</returns>
        public static bool TryInvokeGeneric<TResult>(
            this object instance, out TResult result, string methodName, Type genericArgumentType1, Type genericArgumentType2, object[] parameters = null)
        {
            // result is an out parameter, so it is always assigned on a normal return. The two
            // Types keep their given order.
            return ReflectionUtility.TryInvokeGeneric(instance, out result, methodName, genericArgumentType1, genericArgumentType2, parameters);
        }

        /// <summary>
        /// Invokes the specified static named method where the resulting type of the method call is void and the method has a single generic argument type.
        /// </summary>
        /// <param name="type">The 'Type' extended member.</param>
        /// <param name="methodName">The specified name.</param>
        /// <param name="genericArgumentType">The generic argument type of the called method.</param>
        /// <param name="parameters">The parameters to pass to the called method.</param>
        public static void InvokeGenericStatic(this Type type, string methodName, Type genericArgumentType, object[] parameters = null)
        {
            // No receiver is passed on. The static method is resolved on the Type with one runtime
            // generic argument.
            ReflectionUtility.InvokeGenericStatic(type, methodName, genericArgumentType, parameters);
        }

        /// <summary>
        /// Attempts to invoke the specified static named method where the resulting type of the method call is void and the method has a single generic argument type.
        /// </summary>
        /// <param name="type">The 'Type' extended member.</param>
        /// <param name="methodName">The specified name.</param>
        /// <param name="genericArgumentType">The generic argument type of the called method.</param>
        /// <param name="parameters">The parameters to pass to the called method.</param>
        /// <returns>A value indicating whether the invoking worked or not.</returns>
        public static bool TryInvokeGenericStatic(this Type type, string methodName, Type genericArgumentType, object[] parameters = null)
        {
            // The success flag is returned unchanged. A null parameters array is forwarded as
            // null.
            return ReflectionUtility.TryInvokeGenericStatic(type, methodName, genericArgumentType, parameters);
        }

        /// <summary>
        /// Invokes the specified static named method where the resulting type of the method call is void and the method has two generic argument types.
        /// </summary>
        /// <param name="type">The 'Type' extended member.</param>
        /// <param name="methodName">The specified name.</param>
        /// <param name="genericArgumentType1">The first generic argument type of the called method.</param>
        /// <param name="genericArgumentType2">The second generic argument type of the called method.</param>
        /// <param name="parameters">The parameters to pass to the called method.</param>
        public static void InvokeGenericStatic(this Type type, string methodName, Type genericArgumentType1, Type genericArgumentType2, object[] parameters = null)
        {
            // The two Types are forwarded in the order given. Swapping them changes the invoked
            // instantiation.
            ReflectionUtility.InvokeGenericStatic(type, methodName, genericArgumentType1, genericArgumentType2, parameters);
        }

        /// <summary>
        /// Attempts to invoke the specified static named method where the resulting type of the method call is void and the method has two generic argument types.
        /// </summary>
        /// <param name="type">The 'Type' extended member.</param>
        /// <param name="methodName">The specified name.</param>
        /// <param name="genericArgumentType1">The first generic argument type of the called method.</param>
        /// <param name="genericArgumentType2">The second generic argument type of the called method.</param>
        /// <param name="parameters">The parameters to pass to the called method.</param>
        /// <returns>A value indicating whether the invoking worked or not.</returns>
        public static bool TryInvokeGenericStatic(this Type type, string methodName, Type genericArgumentType1, Type genericArgumentType2, object[] parameters = null)
        {
            // The bool result comes straight from ReflectionUtility, and the generic argument
            // order is kept.
            return ReflectionUtility.TryInvokeGenericStatic(type, methodName, genericArgumentType1, genericArgumentType2, parameters);
        }

        /// <summary>
        /// Invokes the specified static named method with the a single generic argument type.
        /// </summary>
        /// <typeparam name="TResult">The type of the result from invoking the method call.</typeparam>
        /// <param name="type">The 'Type' extended member.</param>
        /// <param name="methodName">The specified name.</param>
        /// <param name="genericArgumentType">The generic argument type of the called method.</param>
        /// <param name="parameters">The parameters to pass to the called method.</param>
        /// <returns>The return value of the invoked method.</returns>
        public static TResult InvokeGenericStatic<TResult>(this Type type, string methodName, Type genericArgumentType, object[] parameters = null)
        {
            // TResult cannot be inferred from these arguments and must be written at the call
            // site.
            return ReflectionUtility.InvokeGenericStatic<TResult>(type, methodName, genericArgumentType, parameters);
        }

        /// <summary>
        /// Attempts to invoke the specified static named method with the a single generic argument type.
        /// </summary>
        /// <typeparam name="TResult">The type of the result from invoking the method call.</typeparam>
        /// <param name="type">The 'Type' extended member.</param>
        /// <param name="result">The value of the invoked method or the default value of type TResult.</param>
        /// <param name="methodName">The specified name.</param>
        /// <param name="genericArgumentType">The generic argument type of the called method.</param>
        /// <param name="parameters">The parameters to pass to the called method.</param>
        /// <returns>A value indicating whether the invoking worked or not.</returns>
        public static bool TryInvokeGenericStatic<TResult>(this Type type, out TResult result, string methodName, Type genericArgumentType, object[] parameters = null)
        {
            // TResult is inferred from the out argument, independently of the runtime generic
            // argument Type.
            return ReflectionUtility.TryInvokeGenericStatic(type, out result, methodName, genericArgumentType, parameters);
        }

        /// <summary>
        /// Invokes the specified static named method with the two generic argument types.
        /// </summary>
        /// <typeparam name="TResult">The type of the result from invoking the method call.</typeparam>
        /// <param name="type">The 'Type' extended member.</param>
        /// <param name="methodName">The specified name.</param>
        /// <param name="genericArgumentType1">The first generic argument type of the called method.</param>
        /// <param name="genericArgumentType2">The second generic argument type of the called method.</param>
        /// <param name="parameters">The parameters to pass to the called method.</param>
        /// <returns>The return value of the invoked method.</returns>
        public static TResult InvokeGenericStatic<TResult>(this Type type, string methodName, Type genericArgumentType1, Type genericArgumentType2, object[] parameters = null)
        {
            // TResult is explicit, and the two runtime Types keep their given order.
            return ReflectionUtility.InvokeGenericStatic<TResult>(type, methodName, genericArgumentType1, genericArgumentType2, parameters);
        }

        /// <summary>
        /// Attempts to invoke the specified static named method with the two generic argument types.
        /// </summary>
        /// <typeparam name="TResult">The type of the result from invoking the method call.</typeparam>
        /// <param name="type">The 'Type' extended member.</param>
        /// <param name="result">The value of the invoked method or the default value of type TResult.</param>
        /// <param name="methodName">The specified name.</param>
        /// <param name="genericArgumentType1">The first generic argument type of the called method.</param>
        /// <param name="genericArgumentType2">The second generic argument type of the called method.</param>
        /// <param name="parameters">The parameters to pass to the called method.</param>
        /// <returns>A value indicating whether the invoking worked or not.</returns>
        public static bool TryInvokeGenericStatic<TResult>(
            this Type type, out TResult result, string methodName, Type genericArgumentType1, Type genericArgumentType2, object[] parameters = null)
        {
            // result is always assigned on a normal return, and the two Types are forwarded in the
            // order given.
            return ReflectionUtility.TryInvokeGenericStatic(type, out result, methodName, genericArgumentType1, genericArgumentType2, parameters);
        }

		/// <summary>
		/// Gets the property name based on the given expression.
		/// </summary>
		/// <typeparam name="T">The type of the given 'T' instance.</typeparam>
		/// <param name="instance">The 'T' extended member.</param>
		/// <param name="expression">The expression to analyze when finding the member's name.</param>
		/// <returns>The name of the member in the given expression.</returns>
		public static string GetPropertyName<T>(this T instance, Expression<Func<T, object>> expression)
		{
			// Only the expression is passed on. The instance just fixes T for inference, so a null
			// instance still reaches this call. A value-type member appears wrapped in a
			// conversion to object in the tree.
			return ReflectionUtility.GetPropertyName(expression);
		}

		/// <summary>
		/// Gets the information of the member based on the given expression.
		/// </summary>
		/// <typeparam name="T">The type of the given 'T' instance.</typeparam>
		/// <param name="instance">The 'T' extended member.</param>
		/// <param name="expression">The expression to analyze when finding the member's information.</param>
		/// <returns>The information of the member in the given expression.</returns>
		public static MemberInfo GetMemberInfo<T>(this T instance, Expression<Func<T, object>> expression)
		{
			// The instance is not passed on, only the expression. The return is MemberInfo rather
			// than PropertyInfo, so a field picked by the expression fits the same return type.
			return ReflectionUtility.GetMemberInfo(expression);
		}
		#endregion
	}
}
