/*
 * A concrete configuration element that stores name and type as XML attributes. As a collection,
 * it holds child entries, each wrapped in BT_BasisKonfigurationProxy<BT_BasisKonfiguration>. The
 * proxy overrides forward to the protected DeserializeElement, SerializeElement, Properties and
 * ElementProperty, so a wrapper can drive this element's XML handling. Children are keyed by the
 * wrapped element's Name.
 */
using System.Configuration;
using System.Xml;

namespace SYRIVO.Net.Global.Konfiguration
{
  public class BT_BasisKonfiguration : ABT_BasisKonfigurationProxy
  {
    #region properties

    [ConfigurationProperty("name", IsRequired = false)]
    public override string Name
    {
      get { return (string)this["name"]; }
      set { this["name"] = value; }
    }

    [ConfigurationProperty("type")]
    public override string type
    {
      get { return (string)this["type"]; }
      set { this["type"] = value; }
    }

    #endregion

    public override void ProxyDeserializeElement(System.Xml.XmlReader _reader, bool _serializeCollectionKey)
    {
      this.DeserializeElement(_reader, _serializeCollectionKey);
    }

    public override ConfigurationPropertyCollection Eigenschaften
    {
      get { return Properties; }
    }

    protected override ConfigurationElement CreateNewElement()
    {
      return new BT_BasisKonfigurationProxy<BT_BasisKonfiguration>();
    }

    /// <summary>
    /// The key is the wrapped element's Name, so two children with the same name share one key.
    /// </summary>
    protected override object GetElementKey(ConfigurationElement _element)
    {
      return ((BT_BasisKonfigurationProxy<BT_BasisKonfiguration>)_element).BasisKonfigurationElement.Name;
    }

    /// <summary>
    /// The setter removes an existing entry at the index before inserting. If the slot is empty, it
    /// only inserts. The entry is kept wrapped in its proxy, as every child element.
    /// </summary>
    public BT_BasisKonfiguration this[int _index]
    {
      get
      {
        return ((BT_BasisKonfigurationProxy<BT_BasisKonfiguration>)BaseGet(_index)).BasisKonfigurationElement;
      }
      set
      {
        // The Count check keeps BaseGet away from indexes at or past the end. With Count 2,
        // setting index 2 only inserts, which appends the entry.
        if (_index < Count && BaseGet(_index) != null)
        {
          BaseRemoveAt(_index);
        }
        BaseAdd(_index, new BT_BasisKonfigurationProxy<BT_BasisKonfiguration> { BasisKonfigurationElement = value });
      }
    }

    public override bool ProxySerializeElement(System.Xml.XmlWriter writer, bool serializeCollectionKey)
    {
      return this.SerializeElement(writer, serializeCollectionKey);
    }

    public override ConfigurationElementProperty ElementEigenschaft
    {
      get { return ElementProperty; }
    }
  }
}
