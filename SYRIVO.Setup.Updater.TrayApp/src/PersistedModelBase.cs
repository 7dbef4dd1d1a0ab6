using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using SYRIVO.Helper.Common;
using SYRIVO.Helper.Diagnostics;
using SYRIVO.Setup.Updater.Data;

namespace SYRIVO.Setup.Updater.TrayApp
{
    /// <summary>
    /// A model whose public properties are kept in an xml file under the user's application data
    /// folder (one file per model type). Properties marked <see cref="NonPersistAttrribute"/> or
    /// <see cref="XmlIgnoreAttribute"/> are neither saved nor loaded.
    /// </summary>
    [Serializable]
    public abstract class PersistedModelBase : ModelBase
    {
        #region Members (1)

        /// <summary>
        /// One serializer per model type, since a serializer made with overrides is not cached by the framework.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, XmlSerializer> _serializers = new ConcurrentDictionary<Type, XmlSerializer>();

        #endregion Members 

        #region Properties (1)

        /// <summary>
        /// Gets the file the model is kept in: %APPDATA%\SYRIVO\Updater\&lt;type name&gt;.xml.
        /// </summary>
        [XmlIgnore]
        [NonPersistAttrribute]
        public string FilePath
        {
            get
            {
                return Path.Combine(Path.Combine(Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SYRIVO"), "Updater"),
                    GetType().Name + ".xml");
            }
        }

        #endregion Properties 

        #region Methods (4)

        /// <summary>
        /// Loads the persisted properties from the file.
        /// </summary>
        /// <returns>false, when the file could not be read</returns>
        public bool Load()
        {
            try
            {
                object loaded;
                using (FileStream stream = File.OpenRead(FilePath))
                {
                    loaded = CreateSerializer().Deserialize(stream);
                }

                foreach (PropertyInfo property in GetPersistedProperties())
                {
                    property.SetValue(this, property.GetValue(loaded, null), null);
                }

                return true;
            }
            catch (Exception ex)
            {
                LoggingManager.TraceWarning("'{0}' could not be loaded: {1}".FormatString(FilePath, ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Saves the persisted properties to the file.
        /// </summary>
        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            using (FileStream stream = File.Create(FilePath))
            {
                CreateSerializer().Serialize(stream, this);
            }
        }

        /// <summary>
        /// Public read/write properties, without those marked NonPersist or XmlIgnore.
        /// </summary>
        private IEnumerable<PropertyInfo> GetPersistedProperties()
        {
            return GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                            .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0
                                        && !p.IsDefined(typeof(NonPersistAttrribute), true)
                                        && !p.IsDefined(typeof(XmlIgnoreAttribute), true));
        }

        /// <summary>
        /// An XmlSerializer for the model type that also leaves out the NonPersist properties.
        /// </summary>
        private XmlSerializer CreateSerializer()
        {
            return _serializers.GetOrAdd(GetType(), BuildSerializer);
        }

        private static XmlSerializer BuildSerializer(Type type)
        {
            var overrides = new XmlAttributeOverrides();
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                                                       .Where(p => p.IsDefined(typeof(NonPersistAttrribute), true)))
            {
                overrides.Add(property.DeclaringType, property.Name, new XmlAttributes { XmlIgnore = true });
            }

            return new XmlSerializer(type, overrides);
        }

        #endregion Methods 
    }
}
