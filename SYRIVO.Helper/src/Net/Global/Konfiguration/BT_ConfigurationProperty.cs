/*
 * Marks a configuration class with the default entry name used for lookup by type.
 */
using System;

namespace SYRIVO.Net.Global.Konfiguration
{
  public class BT_ConfigurationProperty : System.Attribute
  {
    public BT_ConfigurationProperty()
    {
    }

    public bool NoAutoPersist { get; set; }

    public string DefaultName { get; set; }

  }
}
