using System;
using System.Linq;
using System.Reflection;
namespace SYRIVO.Helper.Reflection {
  public static class CopyUtility {
    private const BindingFlags _allInstance = BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic;
    /// <summary>
    /// Reads every readable and writable instance property that is not an indexer, including
    /// non-public ones, from the runtime type up through all base types. Each name and value is
    /// passed to TrySetPropertyValue on the target.
    /// Null arguments throw ArgumentNullException.
    /// </summary>
    public static TTarget CopyProperties<TSource, TTarget>(TSource source, TTarget target)
        where TSource : class
        where TTarget : class {
      if (source == null) {
        throw new ArgumentNullException("source");
      }
      if (target == null) {
        throw new ArgumentNullException("target");
      }
      var srcType = source.GetType();
      do {
        foreach (
            var property in srcType.GetProperties(_allInstance).Where(propertyInfo_ => propertyInfo_.CanWrite && propertyInfo_.CanRead && propertyInfo_.GetIndexParameters().Length == 0)) {
          var srcValue = property.GetValue(source, null);
          target.TrySetPropertyValue(property.Name, srcValue);
        }
        srcType = srcType.BaseType;
      } while (srcType != null);
      return target;
    }
  }
}
