/*
 * Extends the base configuration contract with hooks for reading an element from XML and writing
 * it to XML. It also exposes the element's configuration property collection and its element
 * property.
 */
namespace SYRIVO.Net.Global.Konfiguration
{
    using System.Configuration;
    using System.Xml;

    public interface IBT_BasisKonfigurationProxy : IBT_BasisKonfiguration
    {
        void ProxyDeserializeElement(XmlReader reader, bool serializeCollectionKey);
        bool ProxySerializeElement(XmlWriter writer, bool serializeCollectionKey);
        ConfigurationPropertyCollection Eigenschaften { get; }
        ConfigurationElementProperty ElementEigenschaft { get; }
    }
}
