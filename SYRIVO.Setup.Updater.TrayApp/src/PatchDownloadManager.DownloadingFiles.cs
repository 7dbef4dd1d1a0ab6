/*
 * Maps the base manager's in-progress downloads to patches by matching each download's Id against
 * PatchToInstall.Id in PatchesToDownload. Both methods hide the base versions with new, so a
 * caller holding a DownloadManager reference gets the base results. Results are produced lazily,
 * with one lookup per file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYRIVO.Setup.Updater.Data;

namespace SYRIVO.Setup.Updater.TrayApp
{
  public partial class PatchDownloadManager : DownloadManager
  {
    public new IEnumerable<PatchInstallation> GetDownloadingFiles()
    {
      foreach (DownloadFile _file in base.GetDownloadingFiles())
      {
        // FirstOrDefault gives null when no patch matches, so this sequence can yield null
        // entries.
        PatchInstallation _patchInstallation = PatchesToDownload.Where(v => v.PatchToInstall.Id == _file.Id).FirstOrDefault();

        yield return _patchInstallation;
      }
    }

    public new IEnumerable<Patch> GetDownloadingFiles(Guid patchInstallationId)
    {
      foreach (DownloadFile _file in base.GetDownloadingFiles(patchInstallationId))
      {
        PatchInstallation _patchInstallation = PatchesToDownload.Where(v => v.PatchToInstall.Id == _file.Id).FirstOrDefault();

        yield return _patchInstallation.PatchToInstall;
      }
    }
  }
}
