/*
 * Maps each file name reported as downloading to the entry in it with the same FileName, for one
 * package or for all downloads. Both methods are lazy iterators, so matching runs only while the
 * caller enumerates.
 */
using System.Collections.Generic;
using System.Linq;
using SYRIVO.Setup.Updater.Data;

namespace SYRIVO.Setup.Updater.TrayApp
{
    public partial class PatchDownloadManager : DownloadManager
    {
        public IEnumerable<Patch> GetDownloadingPatches(Package package)
        {
            foreach (string downloadingFile in GetDownloadingFiles(package))
            {
                // Only the first entry with a matching FileName is used; later duplicates are
                // ignored.
                PatchInstallation patchInstallation = it.Where(p => p.FileName == downloadingFile)
                                               .FirstOrDefault();
                // Downloading files with no matching entry are skipped, so fewer results than
                // files may be returned.
                if (patchInstallation != null)
                {
                    yield return patchInstallation.PatchToInstall;
                }
            }
        }

        public IEnumerable<PatchInstallation> GetDownloadingPatches()
        {
            // Same lookup as above, but across all packages, returning the whole installation
            // rather than its patch.
            foreach (string downloadingFile in GetDownloadingFiles())
            {
                PatchInstallation patchInstallation = it.Where(p => p.FileName == downloadingFile)
                                               .FirstOrDefault();
                if (patchInstallation != null)
                {
                    yield return patchInstallation;
                }
            }
        }
    }
}
