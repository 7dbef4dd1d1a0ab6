/*
 * Describes an installable patch by its product and package codes, version, download, texts and
 * command line. As IComparable it must supply CompareTo, so lists of patches can be sorted.
 */
using System;
using SYRIVO.Setup.InstallationsDienst.Interfaces;
using SYRIVO.Setup.Updater.Data;

namespace SYRIVO.Setup.Updater.Interfaces
{
    public interface IPatch : IComparable
    {
        Guid PackageCode { get; }

        Guid ProductCode { get; }

        IVersionType Version { get; }

        DownloadFile RequestDownload { get; }

        string Information { get; }

        string DisplayName { get; }

        string CommandLine { get; }
    }
}
