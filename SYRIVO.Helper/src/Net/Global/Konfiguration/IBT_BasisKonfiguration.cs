/*
 * Contract for a configuration entry with a settable name and a read-only type string.
 */
namespace SYRIVO.Net.Global.Konfiguration
{
    public interface IBT_BasisKonfiguration
    {
        string Name { get; set; }
        string type { get; }
    }
}
