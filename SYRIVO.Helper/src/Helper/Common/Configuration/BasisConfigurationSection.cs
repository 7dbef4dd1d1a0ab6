/*
 * Defines a configuration section with one optional element collection, "Konfigurationen", whose
 * items are added with "Konfiguration" elements and read as BT_BasisKonfiguration entries.
 */
using System.Configuration;
using SYRIVO.Net.Global.Konfiguration;
using SYRIVO.Helper.Common.Properties;
using SYRIVO.Helper.Common;

namespace SYRIVO.Helper.Common.Configuration {
  /// <summary>
  /// Section zur Verwaltung der Ablage Konfigurationen.
  /// </summary>
  public class BasisConfigurationSection : ConfigurationSection {

    /// <summary>
    /// Konfigurationen für die Ablage.
    /// </summary>
    [ConfigurationProperty("Konfigurationen", IsRequired = false), ConfigurationCollection(typeof(BT_BasisKonfigurationCollection<BT_BasisKonfiguration>), AddItemName = "Konfiguration")]
    public virtual BT_BasisKonfigurationCollection<BT_BasisKonfiguration> Konfigurationen {
      // The value held under the key is cast to the declared collection type, so getter and setter
      // must use the same key string as the attribute.
      get { return (BT_BasisKonfigurationCollection<BT_BasisKonfiguration>)this["Konfigurationen"]; }
      set { this["Konfigurationen"] = value; }
    }

  }

}
