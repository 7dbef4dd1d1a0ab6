/*
 * Resolves a readable label for a type member by trying a DisplayAttribute first, then a
 * per-assembly resource table, then the plain member name. The expression overload first reduces a
 * lambda to its MemberInfo through ReflectionUtility and then enters the same chain. Resource
 * managers are created lazily, one per assembly, and kept in a static concurrent cache shared
 * across threads.
 */
namespace SYRIVO.Helper.Common.ComponentModel
{
    using SYRIVO.Helper.Reflection;
    using System;
    using System.Collections.Concurrent;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Resources;

    public static class DisplayUtility
    {
        /// <summary>
        /// Holds one ResourceManager per assembly, so repeated lookups reuse the same manager
        /// instead of creating a new one each time.
        /// </summary>
        private static readonly ConcurrentDictionary<Assembly, ResourceManager> _resourceManagerDictionary = new ConcurrentDictionary<Assembly, ResourceManager>();

        private static DisplayAttribute GetDisplayAttribute(MemberInfo memberInfo) => 
            (DisplayAttribute)Attribute.GetCustomAttributes(memberInfo, typeof(DisplayAttribute), true).FirstOrDefault();

        /// <summary>
        /// Builds a key from the declaring type's full name and the member name, with dots turned
        /// into underscores, and tries it first; it then tries the key with the assembly-name
        /// prefix removed. For example, assembly App.Ui, type App.Ui.Models.Person and member Age
        /// try App_Ui_Models_Person_Age, then Models_Person_Age.
        /// </summary>
        private static string GetDisplayNameByConvention(MemberInfo memberInfo)
        {
            Type declaringType = memberInfo.DeclaringType;
            string fullName = declaringType.FullName;
            ResourceManager displayResource = GetDisplayResource(declaringType.Assembly);
            string name = "{0}.{1}".FormatString(fullName, memberInfo.Name);
            try
            {
                string displayName = displayResource.GetString(name.Replace('.', '_'));
                if (displayName == null)
                {
                    // Replace removes every occurrence of the assembly name followed by a dot, not
                    // only the leading one.
                    displayName = displayResource.GetString(name.Replace(declaringType.Assembly.GetName().Name + ".", string.Empty).Replace('.', '_'));
                }
                return displayName;
            }
            catch (MissingManifestResourceException)
            {
                // A missing DisplayNames resource yields an empty string, so GetDisplayName falls
                // through to the member name.
                return string.Empty;
            }
        }

        private static string GetDisplayNameByDeclaration(MemberInfo memberInfo)
        {
            string displayName = null;
            DisplayAttribute displayAttribute = GetDisplayAttribute(memberInfo);
            if (displayAttribute != null)
            {
                if (displayAttribute.ResourceType != null)
                {
                    // When ResourceType is set, Name is treated as the name of a static string
                    // property on that type; if this leaves displayName null, the literal Name is
                    // used below.
                    ReflectionUtility.TryGetStaticPropertyValue<string>(displayAttribute.ResourceType, out displayName, displayAttribute.Name);
                }
                displayName = displayName ?? displayAttribute.Name;
            }
            return (displayName ?? string.Empty);
        }

        public static string GetDisplayName<T>(Expression<System.Func<T, object>> expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }
            return GetDisplayName(ReflectionUtility.GetMemberInfo<T>(expression));
        }

        public static string GetDisplayName(MemberInfo memberInfo)
        {
            if (memberInfo == null)
            {
                throw new ArgumentNullException("memberInfo");
            }
            // Precedence is attribute, then convention resource, then member name; an empty string
            // at any stage counts as missing.
            string displayName = GetDisplayNameByDeclaration(memberInfo);
            if (string.IsNullOrEmpty(displayName))
            {
                displayName = GetDisplayNameByConvention(memberInfo);
            }
            if (string.IsNullOrEmpty(displayName))
            {
                displayName = memberInfo.Name;
            }
            return displayName;
        }

        public static ResourceManager GetDisplayResource<T>() => 
            GetDisplayResource(typeof(T).Assembly);

        public static ResourceManager GetDisplayResource(Assembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException("assembly");
            }
            // AddOrUpdate with an update that returns the existing value acts as get-or-add; the
            // resource base name is the assembly's simple name plus .DisplayNames.
            return _resourceManagerDictionary.AddOrUpdate(assembly, assembly_ => new ResourceManager("{0}.DisplayNames".FormatString(assembly_.GetName().Name), assembly_), (assembly_, resourceManager_) => resourceManager_);
        }
    }
}
