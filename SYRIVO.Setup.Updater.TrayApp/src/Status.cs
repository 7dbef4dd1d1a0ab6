/*
 * Holds the updater's observable state: download progress, check and install timestamps, error
 * type, message and current status. Each setter raises a property-change notification through the
 * base class. Two helpers derive scheduling times: the next check time from LastChecked and a
 * chosen interval, and the next installation time from a time of day. UpdateStatus and SkipTurn
 * carry NonPersistAttrribute, and the status field is also excluded from binary serialization, so
 * it starts at Started in each new instance. UpdatesAvailableEventArgs carries a collection of
 * available updates to event handlers.
 */
using System;
using System.Xml.Serialization;
using SYRIVO.Setup.Updater.Data;
using System.Windows;

namespace SYRIVO.Setup.Updater.TrayApp
{
  [Serializable]
  public class Status : PersistedModelBase
  {
    private DateTime _lastChecked;
    private bool _skipTurn;
    private bool _hasUpgrade;
    private TimeSpan _updateTime;

    [NonSerialized]
    private UpdateStatusType _updateStatus = UpdateStatusType.Started; 

    private DateTime _nextUpdateCheckTime;
    private DateTime _lastInstalled;
    private string _installationProgressMessage;
    private double _percentDownloaded;
    private string _message = string.Empty;
    private ErrorOccuredType _lastErrorType;
    private DateTime _lastInstanced = DateTime.Now;

    public Status()
    {

    }

    public double PercentDownloaded
    {
      get
      {
        return _percentDownloaded;
      }
      set
      {
        _percentDownloaded = value;
        this.OnPropertyChanged("PercentDownloaded");
        // The bar value is computed from this field and has no setter, so its change must be
        // raised here too.
        this.OnPropertyChanged("PercentDownloadedBar");
      }
    }

    public uint PercentDownloadedBar
    {
      get
      {
        // Scales the fraction to a percentage and truncates toward zero, so 0.425 gives 42.
        return (uint)(this.PercentDownloaded * 100);
      }
    }

    [NonPersistAttrribute]
    public UpdateStatusType UpdateStatus
    {
      get
      {
        return _updateStatus;
      }
      set
      {
        _updateStatus = value;
        this.OnPropertyChanged("UpdateStatus");
      }
    }

    public string Message
    {
      get
      {
        return _message;
      }
      set
      {
          _message = value;
          this.OnPropertyChanged("Message");
      }
    }

    public bool HasUpgrade
    {
      get
      {
        return _hasUpgrade;
      }
      set
      {
        _hasUpgrade = value;
        this.OnPropertyChanged("HasUpgrade");
      }
    }
    public ErrorOccuredType LastErrorType
    {
      get
      {
        return _lastErrorType;
      }
      set
      {
        _lastErrorType = value;
        this.OnPropertyChanged("LastErrorType");
      }
    }

    public DateTime LastChecked
    {
      get
      {
        return _lastChecked;
      }
      set
      {
        _lastChecked = value;
        OnPropertyChanged("LastChecked");
      }
    }

    [NonPersistAttrribute]
    public bool SkipTurn
    {
      get
      {
        return _skipTurn;
      }
      set
      {
        _skipTurn = value;
        OnPropertyChanged("SkipTurn");
      }
    }

    public TimeSpan UpdateTime
    {
      get
      {
        return _updateTime;
      }
      set
      {
        _updateTime = value;
        OnPropertyChanged("UpdateTime");
      }
    }

    /// <summary>
    /// Returns the given time today if it is still ahead, otherwise the same time tomorrow. At
    /// 14:00 with 03:00 it yields tomorrow at 03:00, and at 02:00 it yields today at 03:00. An
    /// exact match also rolls over to tomorrow.
    /// </summary>
    public static DateTime GetNextInstallationTime(TimeSpan _installationTime)
    {
      // is the installation time still ahead today?
      DateTime _checkTime = DateTime.Now.TimeOfDay < _installationTime
        ? DateTime.Now.Date       // yes, so today
        : DateTime.Now.Date.AddDays(1.0); // no, install tomorrow

      // add update time
      return _checkTime + _installationTime;
    }

    public DateTime NextUpdateCheckTime
    {
      get
      {
        return _nextUpdateCheckTime;
      }
      set
      {
        _nextUpdateCheckTime = value;
        OnPropertyChanged("NextUpdateCheckTime");
      }
    }

    /// <summary>
    /// Counts from LastChecked rather than from now, so LastChecked must be set before calling; a
    /// check at 10:15 with OnceAnHour gives 11:15. Any value outside the three named intervals
    /// schedules the next check for the current moment.
    /// </summary>
    public void GenerateNextUpdateCheckTime(UpdateCheckTimeType _checkTimeType)
    {
      DateTime _date = this.LastChecked;

      switch (_checkTimeType)
      {
        case UpdateCheckTimeType.OnceAday:
          this.NextUpdateCheckTime = _date.AddDays(1);
          break;
        case UpdateCheckTimeType.OnceAnHour:
          this.NextUpdateCheckTime = _date.AddHours(1);
          break;
        case UpdateCheckTimeType.OnceAweek:
          this.NextUpdateCheckTime = _date.AddDays(7);
          break;
        default:
          this.NextUpdateCheckTime = DateTime.Now;
          break;
      }
    }

    /// <summary>
    /// Set once when the instance is created and never changed afterwards, so it raises no
    /// notification.
    /// </summary>
    public DateTime LastInstanced
    {
      get
      {
        return _lastInstanced;
      }
    }

    public string InstallationProgressMessage
    {
      get
      {
        return _installationProgressMessage;
      }
      set
      {
        _installationProgressMessage = value;
        OnPropertyChanged("InstallationProgressMessage"); 
      }
    }

    public DateTime LastInstalled
    {
      get
      {
        return _lastInstalled;
      }
      set
      {
        _lastInstalled = value;
        SkipTurn = false; // set SkipTurn to false, so installation takes place at next update time
        OnPropertyChanged("LastInstalled");
      }
    }
  }

  /// <summary>
  /// Hands the collection of available updates to event handlers; the reference is stored as given
  /// and exposed read-only.
  /// </summary>
  public class UpdatesAvailableEventArgs : EventArgs
  {
    private UpdateInstallationCollection _availableUpdates;

    public UpdatesAvailableEventArgs(UpdateInstallationCollection availableUpdates)
    {
      _availableUpdates = availableUpdates;
    }

    public UpdateInstallationCollection AvailableUpdates
    {
      get
      {
        return _availableUpdates;
      }
    }
  }
}
