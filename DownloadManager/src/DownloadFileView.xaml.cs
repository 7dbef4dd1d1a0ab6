using System.Windows;

namespace DownloadManager
{
    /// <summary>
    /// Dialog that edits the address and the name of a download (DataContext: ViewModel.DownloadFile);
    /// the dialog service opens it for the view model.
    /// </summary>
    public partial class DownloadFileView : Window
    {
        public DownloadFileView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// OK closes the dialog with true; Cancel (IsCancel) closes it with false.
        /// </summary>
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
