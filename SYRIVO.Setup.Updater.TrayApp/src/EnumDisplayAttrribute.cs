using System;

namespace SYRIVO.Setup.Updater.TrayApp
{
    /// <summary>
    /// Gives an enum member the name shown to the user.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class EnumDisplayAttrribute : Attribute
    {
        /// <summary>
        /// Gets or sets the name shown to the user.
        /// </summary>
        public string DisplayName { get; set; }
    }
}
