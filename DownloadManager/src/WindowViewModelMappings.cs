/*
 * Maps view-model types to the window types the dialog service opens for them; a download row maps
 * to the download edit view.
 */
using System;
using System.Collections.Generic;
using SYRIVO.Helper.WPF.DialogService;
using DownloadManager.ViewModel;

namespace DownloadManager
{
    public class WindowViewModelMappings : IWindowViewModelMappings
    {
        IDictionary<Type, Type> mappings;

        public WindowViewModelMappings()
        {
            mappings = new Dictionary<Type, Type>
                {
                    { typeof(DownloadFileCollection), typeof(string)},
                    { typeof(DownloadFile),typeof(DownloadFileView) }
                };
        }

        public Type GetWindowTypeFromViewModelType(Type viewModelType)
        {
            // The indexer throws KeyNotFoundException for any view-model type not in the table.
            return mappings[viewModelType];
        }
    }
}
