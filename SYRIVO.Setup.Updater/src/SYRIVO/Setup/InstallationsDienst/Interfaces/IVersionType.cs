/*
 * Four unsigned, writable parts of a version number: major, minor, patch and build.
 */
namespace SYRIVO.Setup.InstallationsDienst.Interfaces
{
    public interface IVersionType
    {
        uint MajorVersion { get; set; }

        uint MinorVersion { get; set; }

        uint PatchVersion { get; set; }

        uint BuildVersion { get; set; }
    }
}
