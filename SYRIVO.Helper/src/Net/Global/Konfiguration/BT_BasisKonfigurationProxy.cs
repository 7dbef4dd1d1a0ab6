/*
 * Wraps one configuration entry so that a collection can hold entries of different classes. On
 * reading, the XML type attribute, or a default type found by element name, picks the class; that
 * class is instantiated and reads the element itself. Properties, ElementProperty and writing are
 * forwarded to that inner element through its proxy members. Key reports the inner element's Name,
 * or a GUID fixed per wrapper when there is no inner element.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using System.Xml;
using System.Linq;
using SYRIVO.Helper.Common.Diagnostics;

namespace SYRIVO.Net.Global.Konfiguration
{
  /// <summary>
  /// ConfigurationElement, in dem hinterlegt wird, welche Klasse zu serialisieren ist (xml-Attribut "type" 
  /// 
  /// </summary>
  /// <typeparam name="BaseClass"></typeparam>
  public class BT_BasisKonfigurationProxy<BaseClass> : ConfigurationElement where BaseClass:IBT_BasisKonfigurationProxy, new()
  {
    public BT_BasisKonfigurationProxy()
    {
    }

    public BaseClass BasisKonfigurationElement
    {
      get
      {
        if (m_basisKonfigurationElement == null)
        {
          m_basisKonfigurationElement = new BaseClass();
        }
        return m_basisKonfigurationElement;
      }
      set { m_basisKonfigurationElement = value; }
    }

    /// <summary>
    /// The field is filled eagerly because Properties and ElementProperty read it directly rather
    /// than through the lazy getter.
    /// </summary>
    private BaseClass m_basisKonfigurationElement = new BaseClass();

    /// <summary>
    /// This fallback key is used only while the inner element is null. A fresh GUID per wrapper
    /// keeps such wrappers apart.
    /// </summary>
    private readonly string fakeKey = Guid.NewGuid().ToString();
    public string Key
    {
      get
      {
        if (m_basisKonfigurationElement != null)
        {
          return m_basisKonfigurationElement.Name;
        }
        else
        {
          return fakeKey;

        }
      }
    }

    protected override bool SerializeToXmlElement(System.Xml.XmlWriter writer, string elementName)
    {
      return base.SerializeToXmlElement(writer, elementName);
    }
    public void Deserialisiere(XmlReader reader, bool serializeCollectionKey)
    {
      this.DeserializeElement(reader, serializeCollectionKey);
    }

    protected override ConfigurationPropertyCollection Properties
    {
      get
      {
        return m_basisKonfigurationElement.Eigenschaften;
      }
    }

    protected override void Unmerge(ConfigurationElement sourceElement, ConfigurationElement parentElement, ConfigurationSaveMode saveMode)
    {
      // Before the base unmerge runs, this wrapper takes over the source's inner element instance
      // (shared, not cloned). Properties then reads that same element's property collection.
      var _master = (BT_BasisKonfigurationProxy<BaseClass>)sourceElement;
      BT_BasisKonfigurationProxy<BaseClass>.Copy(this, _master);
      base.Unmerge(sourceElement, parentElement, saveMode);
    }

    public static void Copy(BT_BasisKonfigurationProxy<BaseClass> _clone, BT_BasisKonfigurationProxy<BaseClass> _master)
    {
      _clone.BasisKonfigurationElement = _master.BasisKonfigurationElement;
    }

    protected override ConfigurationElementProperty ElementProperty
    {
      get
      {
        return m_basisKonfigurationElement.ElementEigenschaft;
      }
    }

    protected override void DeserializeElement(System.Xml.XmlReader _reader, bool _serializeCollectionKey)
    {

      // Without a name attribute the tag name serves as the name, so <Mail /> gives "Mail".
      // getDefaultType then matches that name against DefaultName attributes.
      string configName = _reader.GetAttribute("name") ?? _reader.Name;
      string configType = _reader.GetAttribute("type") ?? getDefaultType(configName);

      System.Type instanceType = null;
      try
      {
        // If getDefaultType found nothing, configType is empty. Loading it ends in one of the
        // ArgumentExceptions thrown below.
        var type = System.Type.GetType(configType);
        if (type == null)
        {
          throw new ArgumentException(string.Format("Typ {0} konnte nicht gefunden werden", configType));
        }
        // A public ConfigurationType property on the named type redirects instantiation to the
        // Type it returns, read with a null target. A null or non-Type value leads to the
        // exception below.
        var propInfo = type.GetProperty("ConfigurationType");
        if (propInfo == null)
        {
          instanceType = type;
        }
        else
        {
          instanceType = propInfo.GetValue(null, null) as System.Type;
        }
      }
      catch (TypeLoadException)
      {
        throw new ArgumentException(string.Format("Typ {0} konnte nicht geladen werden", configType));
      }
      catch (ArgumentException argEx)
      {
        throw new ArgumentException(string.Format("Typ {0} konnte nicht geladen werden", configType), argEx);
      }

      if (instanceType == null)
      {
        throw new ArgumentException(string.Format("Probleme beim Auffinden von Typ {0}", configType));
      }

      // The chosen type needs a parameterless constructor and must be castable to BaseClass;
      // otherwise Activator or the cast throws.
      m_basisKonfigurationElement = (BaseClass)Activator.CreateInstance(instanceType);
      // An unnamed element is given a GUID name before the inner element reads the XML.
      if (string.IsNullOrWhiteSpace(m_basisKonfigurationElement.Name))
      {
        m_basisKonfigurationElement.Name = Guid.NewGuid().ToString();
      }
      m_basisKonfigurationElement.ProxyDeserializeElement(_reader, _serializeCollectionKey);

    }


    /// <summary>
    /// basisKonfigurationElement 
    /// </summary>
    /// <param name="_index"></param>
    /// <returns></returns>
    public object this[string _index]
    {
      // Reads the value of the property that the inner element declares under this name from the
      // inner element, which read the XML itself; this wrapper's own values stay unset.
      get { return ((ConfigurationElement)(object)m_basisKonfigurationElement).ElementInformation.Properties[_index].Value; }
    }

    protected override bool SerializeElement(System.Xml.XmlWriter writer, bool serializeCollectionKey)
    {
      bool rtn = false;
      // Writing is left to the inner element, which emits its own attributes. The base path is
      // reached only when the field has been set to null.
      if (m_basisKonfigurationElement != null)
      {
        rtn = m_basisKonfigurationElement.ProxySerializeElement(writer, serializeCollectionKey);
      }
      else
      {
        rtn = base.SerializeElement(writer, serializeCollectionKey);
      }

      return rtn;

    }

    /// <summary>
    /// Scans types from all loaded assemblies for one whose BT_ConfigurationProperty DefaultName
    /// equals the element name. The first match returns its assembly-qualified name; with no match
    /// the result is an empty string.
    /// </summary>
    private string getDefaultType(string elementName)
    {
      var typesOfBasisKonfiguration = getAllTypesOfBasisKonfiguration(AppDomain.CurrentDomain.GetAssemblies());
      var defaultType = string.Empty;
      for (int i = 0; i < typesOfBasisKonfiguration.Count() && string.IsNullOrEmpty(defaultType); i++)
      {
        var konfigType = typesOfBasisKonfiguration.ToList()[i];
        if (BT_Konfiguration.GetDefaultNameByType(konfigType) == elementName)
        {
          defaultType = konfigType.AssemblyQualifiedName;
          break;
        }
      }
      return defaultType;
    }



    private static IEnumerable<Type> getAllTypesOfBasisKonfiguration(IEnumerable<Assembly> assemblies)
    {
      //Liste aller verfügbaren Typen, die auf IBT_BasisKonfiguration matchen
      var allTypes = new List<Type>() as IEnumerable<Type>;

      //nach Typen suchen, die auf IBT_BasisKonfiguration matchen
      //und in Liste allTypes hinterlegen
      foreach (var assembly in assemblies)
      {
        // A ReflectionTypeLoadException from GetTypes propagates to the caller.
        var typesInAssembly = assembly.GetTypes();
        if (typesInAssembly.Length != 0)
        {
          // A type qualifies if it implements IBT_BasisKonfiguration, directly or inherited, and
          // has a public parameterless constructor. The query is lazy and is evaluated when the
          // result is enumerated.
          var typesImplementingBasisKonfiguration =
              from typeImplementingBasisKonfiguration in typesInAssembly
              where typeImplementingBasisKonfiguration.GetInterfaces().Contains(typeof(IBT_BasisKonfiguration))
              && typeImplementingBasisKonfiguration.GetConstructor(System.Type.EmptyTypes) != null
              select typeImplementingBasisKonfiguration;

          allTypes = allTypes.Concat(typesImplementingBasisKonfiguration);
        }
      }
      return allTypes;
    }

  }
}
