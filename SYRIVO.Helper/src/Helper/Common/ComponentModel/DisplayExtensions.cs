/*
 * Extension that lets any instance resolve a member's display name through DisplayUtility; the
 * instance itself is never read.
 */
namespace SYRIVO.Helper.Common.ComponentModel
{
    using System.Linq.Expressions;

    public static class DisplayExtensions
    {
        public static string GetDisplayName<T>(this T instance, Expression<System.Func<T, object>> expression) => 
            DisplayUtility.GetDisplayName<T>(expression);
    }
}
