using System;

namespace SYRIVO.Setup.Updater.TrayApp
{
    /// <summary>
    /// Marks a property of a <see cref="PersistedModelBase"/> that is not saved to and not loaded from its file.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class NonPersistAttrribute : Attribute
    {
    }
}
