/*
 * Extension form of CopyUtility.CopyProperties: copies the source's properties onto the target and
 * returns that target.
 */
namespace SYRIVO.Helper.Reflection {
  public static class CopyExtensions {
    public static TTarget CopyProperties<TTarget>(this object source, TTarget target)
        where TTarget : class {
      return CopyUtility.CopyProperties(source, target);
    }
  }
}
