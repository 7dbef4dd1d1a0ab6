using SYRIVO.Helper.WPF;
using SYRIVO.Helper.WPF.DialogService;
using SYRIVO.Setup.Updater;
using SYRIVO.Setup.Updater.Data;
using SYRIVO.Setup.Updater.Model;
using SYRIVO.Setup.Updater.TrayApp;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace DownloadManager.ViewModel
{
    /// <summary>
    /// Grid source that mirrors the manager's files, adding and removing rows as the manager
    /// reports them and refreshing rows on progress.
    /// </summary>
    public class DownloadFileCollection : ObservableCollection<DownloadFile>
    {
        PatchDownloadManager _downloadManager = PatchDownloadManager.Instance;
        /// <summary>
        /// Manager events arrive on its worker threads and scan the rows under this lock; rows are
        /// added, removed and cleared under it too.
        /// </summary>
        object _syncRoot = new object();

        public ICommand AddDownloadCommand { get; private set; }
        public ICommand RefreshDownloadsCommand { get; private set; }

        public DownloadFileCollection()
        {
            // Handlers are attached to the shared singleton and never detached, so each new
            // collection keeps receiving manager events.
            _downloadManager.DownloadProgess += _downloadManager_DownloadProgess;
            _downloadManager.NewMessage += _downloadManager_NewMessage;
            AddDownloadCommand = new RelayCommand(addDownload);
            RefreshDownloadsCommand = new RelayCommand(refreshDownloads);


            _downloadManager.FileRemoved += _downloadManager_FileRemoved;
            _downloadManager.FileAdded += _downloadManager_FileAdded;
            _downloadManager.ErrorOccured += _downloadManager_ErrorOccured;
        }

        private void _downloadManager_NewMessage(object sender, NewMessageEventArgs e)
        {
            RaiseDownloadFilesPropertiesChanged();
        }

        private void _downloadManager_ErrorOccured(object sender, ErrorOccuredEventArgs e)
        {
            lock (_syncRoot)
            {
                foreach (var downloadFile in this)
                {
                    downloadFile.RaisePropertiesChanged();
                }
            }
        }

        void _downloadManager_FileAdded(object sender, FileAddedEventArgs e)
        {
            if (e.AddedFile != null)
            {
                DownloadFile fileToAdd = new DownloadFile(e.AddedFile);
                if (fileToAdd != null)
                {
                    // Manager events may arrive off the UI thread, and an ObservableCollection
                    // bound to the grid must be changed on the dispatcher thread.
                    System.Windows.Application.Current.Dispatcher.Invoke(
                        new Action(
                          () =>
                          {
                              lock (_syncRoot)
                              {
                                  Add(fileToAdd);
                              }
                          }
                    )
                   );

                }
            }
        }

        void _downloadManager_FileRemoved(object sender, FileRemovedEventArgs e)
        {
            if (e.RemovedFile != null)
            {
                DownloadFile fileToRemove = null;
                // The scan runs on the calling thread, not the dispatcher; the lock keeps adds and
                // removes made on the UI thread out of it.
                lock (_syncRoot)
                {
                    foreach (var downloadFile in this)
                    {
                        if (downloadFile.IsItModel(e.RemovedFile))
                        {
                            fileToRemove = downloadFile;
                            break;
                        }
                    }
                }
                if (fileToRemove != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(
                     new Action(
                       () =>
                       {
                           lock (_syncRoot)
                           {
                               Remove(fileToRemove);
                           }
                       }
                  )
                );

                }
            }
        }

        void addDownload(object parameter)
        {
            var dialogService = ServiceLocator.Resolve<IDialogService>();
            // The model is registered with the manager only when the dialog is closed with OK; a
            // cancelled dialog adds no download.
            SYRIVO.Setup.Updater.TrayApp.DownloadFile downloadFile = new SYRIVO.Setup.Updater.TrayApp.DownloadFile();
            DownloadFile viewModelDownloadFile = new DownloadFile(downloadFile);


            if (dialogService.ShowDialog<DownloadFileView>(this, viewModelDownloadFile) != true)
            {
                return;
            }
            PatchDownloadManager.Instance.FilesToDownload.Add(downloadFile);
            // The row is added directly rather than through FileAdded, and Start then picks up the
            // new entry.
            lock (_syncRoot)
            {
                Add(viewModelDownloadFile);
            }
            PatchDownloadManager.Instance.Start();
        }

        void refreshDownloads(object parameter)
        {
            // Clearing first lets the FileAdded events raised while restoring rebuild the list
            // without duplicate rows.
            lock (_syncRoot)
            {
                Clear();
            }
            PatchDownloadManager.Instance.RestoreDownloadCollection();
        }

        void _downloadManager_DownloadProgess(object sender, EventArgs e)
        {
            RaiseDownloadFilesPropertiesChanged();
        }

        /// <summary>
        /// Notifications are raised on the thread that fired the manager event, under the lock that
        /// keeps rows from being added or removed meanwhile; WPF marshals scalar property changes to
        /// the binding.
        /// </summary>
        void RaiseDownloadFilesPropertiesChanged()
        {
            lock (_syncRoot)
            {
                foreach (var downloadFile in this)
                {
                    downloadFile.RaisePropertiesChanged();
                }
            }
        }

    }

}
