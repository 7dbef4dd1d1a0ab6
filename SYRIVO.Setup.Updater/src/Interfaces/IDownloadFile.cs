/*
 * Contract for a download entry's location, priority and size; DownloadFile also carries a Hash
 * that this interface leaves out.
 */
using System;

namespace SYRIVO.Setup.Updater.Interfaces
{
    public interface IDownloadFile
    {
        int Priority { get; set; }

        int Size { get; set; }

        Uri Url { get; set; }
    }
}
