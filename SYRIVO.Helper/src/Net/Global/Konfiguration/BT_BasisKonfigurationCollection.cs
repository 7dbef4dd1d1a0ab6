using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;

namespace SYRIVO.Net.Global.Konfiguration
{
  /// <summary>
  /// Basis-Datencontainer für typisierten Zugriff auf BT_BasisKonfiguration-Collection
  /// </summary>
  /// <typeparam name="T">Konfigurationstyp</typeparam>
  public class BT_BasisKonfigurationCollection<T> : ConfigurationElementCollection<string, BT_BasisKonfigurationProxy<BT_BasisKonfiguration>>, IEnumerable<T> where T : ABT_BasisKonfigurationProxy
  {
    #region overriden members

    /// <summary>
    /// Dieser Wert sollte immer auf ConfigurationElementCollectionType.BasicMap gestellt sein.
    /// </summary>
    public override ConfigurationElementCollectionType CollectionType
    {
      get
      {
        return ConfigurationElementCollectionType.BasicMap;
      }
    }

    /// <summary>
    /// Bezeichnung der Elemente innerhalb der SektionsGroup
    /// </summary>
    protected override string ElementName
    {
      get
      {

        // GetProperty without FlattenHierarchy does not return inherited static members, so the
        // loop walks up the base types itself. The nearest declaration wins, so a subclass can
        // override "Konfiguration".
        System.Type type = typeof(T);
        //suche nach dem static member "ElementBezeichnung"
        PropertyInfo pinfo = null;
        while ((pinfo = type.GetProperty("ElementBezeichnung", BindingFlags.Static | BindingFlags.Public)) == null && type.BaseType != null)
        {
          type = type.BaseType;
        }

        //static member "ElementBezeichnung" auslesen
        return pinfo.GetValue(null, null) as string;
      }
    }

    /// <summary>
    /// Gibt einen Key für ein übergebenes Element zurück.
    /// Hier wird der hinterlegte ConfigurationName der Konfigeinstellung als Key verwendet
    /// </summary>
    /// <param name="_element"></param>
    /// <returns></returns>
    protected override string GetElementKey(BT_BasisKonfigurationProxy<BT_BasisKonfiguration> _element)
    {
      // Entries without a name attribute are given a Guid name during deserialization, so they
      // still get distinct keys.
      return _element.BasisKonfigurationElement.Name;
    }

    #endregion

    #region Implementierung von IEnumerable

    public IEnumerator<T> GetEnumerator()
    {
      for (int i = 0; i < Count; i++)
      {
        // Because of the as cast, an element whose type is not T is yielded as null instead of
        // throwing.
        yield return (this[i].BasisKonfigurationElement as T);
      }
    }

    public T GetKonfigElementAt(int index) {
      // As in the enumerator, this returns null when the element at the index is not a T.
      return (this[index].BasisKonfigurationElement as T);
    }
    #endregion
  }
}
