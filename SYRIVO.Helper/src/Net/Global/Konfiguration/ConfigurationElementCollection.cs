using System;
using System.Configuration;
using System.Collections.Generic;

namespace SYRIVO.Net.Global.Konfiguration
{
  /// <summary>
  /// Wrapper auf ConfigurationElementCollection, um das wiederholte Arbeiten mit Collections 
  /// zu vereinfachen.
  /// </summary>
  /// <typeparam name="ElementKey">Typ des Schlüssels, anhand dessen Kollektionselemente vergleichbar sind.</typeparam>
  /// <typeparam name="ElementTyp">Typ der Kollektionselemente.</typeparam>
  public abstract class ConfigurationElementCollection<ElementKey, ElementTyp> : ConfigurationElementCollection, IEnumerator<ElementTyp> where ElementTyp : ConfigurationElement, new()
  {
    /// <summary>
    /// Dieser Wert sollte immer auf ConfigurationElementCollectionType.BasicMap gestellt sein.
    /// </summary>
    public override abstract ConfigurationElementCollectionType CollectionType { get; }

    /// <summary>
    /// Bezeichnung der Elemente innerhalb der SektionsGroup
    /// </summary>
    protected override abstract string ElementName { get; }

    /// <summary>
    /// Gibt den Schlüssel eines Kollektionselements zurück.
    /// </summary>
    /// <param name="element">Das Kollektionselement, dessen Schlüssel ermittelt werden soll.</param>
    /// <returns></returns>
    protected abstract ElementKey GetElementKey(ElementTyp element);

    protected override ConfigurationElement CreateNewElement()
    {
      // ElementTyp is created through its parameterless constructor, as the new() constraint
      // requires.
      return new ElementTyp();
    }

    protected override Object GetElementKey(ConfigurationElement element)
    {
      // Bridges the untyped base call to the typed key. An element of another type throws
      // InvalidCastException.
      return GetElementKey((ElementTyp)element);
    }
    public void Add(ElementTyp _element)
    {
      BaseAdd(_element);
    }
    public void Remove(ElementKey key)
    {
      BaseRemove(key);
    }
    public ElementTyp this[ElementKey key]
    {
      // Returns null for an unknown key instead of throwing.
      get { return (ElementTyp)BaseGet(key); }
    }
    public ElementTyp this[int index]
    {
      // Positional access in collection order. An index out of range makes BaseGet throw.
      get { return (ElementTyp)BaseGet(index); }
    }

    public ElementTyp Current
    {
      get { return (ElementTyp)Enumerator.Current; }
    }

    public void Dispose()
    {
    }

    object System.Collections.IEnumerator.Current
    {
      get { return Enumerator.Current; }
    }

    #region wrapper auf einen von GetEnumerator geholten Enumerator
    // MoveNext, Current und Reset arbeiten auf demselben Enumerator.
    private System.Collections.IEnumerator m_enumerator;
    private System.Collections.IEnumerator Enumerator
    {
      get { return m_enumerator ?? (m_enumerator = GetEnumerator()); }
    }

    public bool MoveNext()
    {
      return Enumerator.MoveNext();
    }

    public void Reset()
    {
      Enumerator.Reset();
    }
    #endregion
  }
}
