/*
 * Exposes a Configuration's AutomaticDownload flag for binding, plus an OK command that saves the
 * configuration and closes the window passed as the command parameter. Changes made through the
 * property are written out only when OK runs.
 */
using System;
using System.Windows;
using SYRIVO.Helper.WPF;

using SYRIVO.Setup.Updater.Data;

namespace SYRIVO.Setup.Updater.TrayApp.AskForInternetConnectionWindow
{
  /// <summary>
  /// This is the view model for the AskForInternetConnectionWindow.
  /// </summary>
  [Serializable]
  public class AskForInternetConnectionWindowViewModel : ViewModelBase
  {

    private Configuration _configuration;
    [NonSerialized]
    private readonly RelayCommand<Window> _okCommand;
    
    public RelayCommand<Window> OkCommand
    {
      get { return _okCommand; }
    }


    public AskForInternetConnectionWindowViewModel(Configuration configuration)
    {
      _configuration = configuration;
      // setup commands
      _okCommand = new RelayCommand<Window>(window => okPressed(window), window => true);
    }

    public bool AutomaticDownload
    {
      get { return _configuration.AutomaticDownload; }
      // Writes straight into the shared Configuration; nothing is persisted until okPressed calls
      // Save.
      set { _configuration.AutomaticDownload = value; }
    }

    private void okPressed(Window senderWindow)
    {
      _configuration.Save();
      senderWindow.Close();
    }
  }
}
