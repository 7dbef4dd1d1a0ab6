/*
 * Builds a WPF image for a command type by pointing a new BitmapImage at a pack URI in the Images
 * folder of the TrayApp assembly. Each call creates a separate image object. Start, Success and
 * Reboot all map to the same ok.png.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CommandType = SYRIVO.Setup.Updater.TrayApp.Images.CommandType;

namespace SYRIVO.Setup.Updater.TrayApp.Images
{
  public static class ImageFactory
  {
    public static ImageSource Create(CommandType commandType)
    {
      BitmapImage img = new BitmapImage();
      // UriSource may only be set between BeginInit and EndInit; the image takes its settings when
      // EndInit is called.
      img.BeginInit();
      switch (commandType)
      {
        // For example, Check resolves to Images/update.png, embedded as a resource in the
        // SYRIVO.Setup.Updater.TrayApp assembly.
        case CommandType.Check: img.UriSource = new Uri("pack://application:,,,/SYRIVO.Setup.Updater.TrayApp;component/Images/update.png"); break;
        case CommandType.Download: img.UriSource = new Uri("pack://application:,,,/SYRIVO.Setup.Updater.TrayApp;component/Images/Download.png"); break;
        case CommandType.Install: img.UriSource = new Uri("pack://application:,,,/SYRIVO.Setup.Updater.TrayApp;component/Images/install.ico"); break;
        case CommandType.Start: img.UriSource = new Uri("pack://application:,,,/SYRIVO.Setup.Updater.TrayApp;component/Images/ok.png"); break;
        case CommandType.Error: img.UriSource = new Uri("pack://application:,,,/SYRIVO.Setup.Updater.TrayApp;component/Images/Warning_48x48_72.png"); break;
        case CommandType.Success: img.UriSource = new Uri("pack://application:,,,/SYRIVO.Setup.Updater.TrayApp;component/Images/ok.png"); break;
        case CommandType.Reboot: img.UriSource = new Uri("pack://application:,,,/SYRIVO.Setup.Updater.TrayApp;component/Images/ok.png"); break;
      }
      img.EndInit();
      return img;
    }
  }





}
