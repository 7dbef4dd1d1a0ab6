/*
 * Exception for a missing section, a missing entry or a wrong entry type, optionally wrapping the
 * cause.
 */
using System;

namespace SYRIVO.Net.Global.Konfiguration
{
  public class BT_KonfigurationException : ApplicationException
  {
    public BT_KonfigurationException(string _message) : base(_message) { }
    public BT_KonfigurationException(string _message, Exception _innerException) : base(_message, _innerException) { }
  }
}
