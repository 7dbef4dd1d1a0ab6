/*
 * Declares the public proxy members through which a wrapper element reaches a collection's
 * protected ConfigurationElement parts: XML reading and writing, its property collection, its
 * element property, and its name and type.
 */
using System.Configuration;
using System.Xml;

namespace SYRIVO.Net.Global.Konfiguration
{
  public abstract class ABT_BasisKonfigurationProxy : ConfigurationElementCollection, IBT_BasisKonfigurationProxy, IBT_BasisKonfiguration
  {

    protected ABT_BasisKonfigurationProxy()
    {
    }

    /// <summary>
    /// This is static so BT_BasisKonfigurationCollection can read it by reflection without an
    /// instance, walking up from derived types to find it.
    /// </summary>
    public static string ElementBezeichnung
    {
      get { return "Konfiguration"; }
    }

    #region IBT_BasisKonfiguration Member

    public abstract void ProxyDeserializeElement(XmlReader reader, bool serializeCollectionKey);
    public abstract bool ProxySerializeElement(XmlWriter writer, bool serializeCollectionKey);
    public abstract ConfigurationPropertyCollection Eigenschaften { get; }
    public abstract ConfigurationElementProperty ElementEigenschaft {get;}
    public abstract string Name { get; set; }
    public abstract string type { get; set; }

    #endregion
  }
}
