/*
 * Loads the custom configuration section once in the static constructor and serves typed entries
 * from it, by name or by a class's DefaultName. Outside the web, the static constructor also
 * watches the exe's config file; each write refreshes and reloads the section and raises
 * KonfigurationDateiGeaendert. Save writes the in-memory entries back into the exe configuration.
 * All lookups read the shared s_btNetSection field, which each reload replaces.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using SYRIVO.Helper.Common.Configuration;
using SYRIVO.Helper.Common.Diagnostics;

namespace SYRIVO.Net.Global.Konfiguration
{
  public static class BT_Konfiguration
  {
    #region Constructors
    /// <summary>
    /// The first access to any member runs this code. An exception here surfaces as a
    /// TypeInitializationException and leaves the class unusable for the rest of the process.
    /// </summary>
    static BT_Konfiguration()
    {
      LoadBTNetSection();
      if (!IsWeb)
      {
        initFileWatcher();
      }
    }
    #endregion


    #region Konfigurations-Events

    //http://stackoverflow.com/questions/4082710/simple-event-handling-in-c-sharp
    //Eventdefinitionen
    public delegate void KonfigurationDateiGeaendertEventHandler();
    //Eventhandler
    public static event KonfigurationDateiGeaendertEventHandler KonfigurationDateiGeaendert;
    #endregion

    public static void LoadBTNetSection()
    {
      LoadBTNetSection(KonfigurationStrings.BTNetSection);
    }

    private static BasisConfigurationSection s_btNetSection;

    public static void LoadBTNetSection(string sectionName)
    {
      try
      {
        // Filled in a local first, so a reader on another thread never sees the field null in between.
        var section = (BasisConfigurationSection)ConfigurationManager.GetSection(sectionName);
        // When no section is found under the name, the single declared BasisConfigurationSection
        // of the config file is used, whatever its name. With zero or several candidates, the
        // field becomes null and lookups report a missing section.
        if (section == null)
        {
          Configuration config;
          if (IsWeb)
          {
            config = WebConfigurationManager.OpenWebConfiguration("~");
          }
          else
          {
            config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
          }
          var sectionDeclarations = config.Sections.Cast<ConfigurationSection>().Where(s => s.SectionInformation.IsDeclared && s is BasisConfigurationSection);
          if (sectionDeclarations.Count() == 1)
          {
            //dirty coding, aber ist sehr elegant
            section = sectionDeclarations.First() as BasisConfigurationSection;
          }
        }
        s_btNetSection = section;
      }
      catch (Exception ex)
      {
        throw new BT_KonfigurationException(KonfigurationStrings.FEHLER_SECTION_NICHT_VORHANDEN, ex);
      }
    }

    internal static bool IsSectionLoaded
    {
      get { return s_btNetSection != null; }
    }

    public static IBT_BasisKonfiguration GetKonfiguration(string _konfigBezeichnung)
    {
      if (IsSectionLoaded)
      {
        // A null result is reported as a missing configuration with the requested name.
        var konfig = s_btNetSection.Konfigurationen[_konfigBezeichnung];
        if (konfig == null)
        {
          throw new BT_KonfigurationException(String.Format(KonfigurationStrings.FEHLER_KONFIGURATION_NICHT_VORHANDEN, _konfigBezeichnung));
        }
        else
        {
          return konfig.BasisKonfigurationElement;
        }
      }
      throw new BT_KonfigurationException(KonfigurationStrings.FEHLER_SECTION_NICHT_VORHANDEN);

    }

    public static T GetKonfiguration<T>(string _konfigBezeichnung) where T : BT_BasisKonfiguration
    {
      var konfiguration = GetKonfiguration(_konfigBezeichnung);
      try
      {
        // When the stored element is of another class, the cast throws. That is turned into a
        // BT_KonfigurationException naming T.
        return (T)konfiguration;
      }
      catch (Exception)
      {
        throw new BT_KonfigurationException(String.Format(KonfigurationStrings.FEHLER_KONFIGURATIONSTYP_FALSCH, typeof(T).FullName));
      }
    }

    public static T GetKonfiguration<T>() where T : BT_BasisKonfiguration
    {
      // If T carries no BT_ConfigurationProperty, the lookup name is an empty string.
      var konfiguration = GetKonfiguration(GetDefaultNameByType(typeof(T)));
      try
      {
        return (T)konfiguration;
      }
      catch (Exception)
      {
        throw new BT_KonfigurationException(String.Format(KonfigurationStrings.FEHLER_KONFIGURATIONSTYP_FALSCH, typeof(T).FullName));
      }
    }

    public static string GetDefaultNameByType(Type configType)
    {
      var defaultName = string.Empty;

      // Passing false means only an attribute declared on configType itself counts, not one on a
      // base class. The first attribute found is used.
      var confPropAttr = configType.GetCustomAttributes(typeof(BT_ConfigurationProperty), false);

      if (confPropAttr != null && confPropAttr.Length != 0)
      {
        defaultName = (confPropAttr[0] as BT_ConfigurationProperty).DefaultName;
      }

      return defaultName;
    }

    public static void Save()
    {
      if (!IsSectionLoaded)
      {
        throw new BT_KonfigurationException(KonfigurationStrings.FEHLER_SECTION_NICHT_VORHANDEN);
      }

      var executable = SYRIVO.Helper.Common.Diagnostics.AppInfo.ExecutablePath;
      //Config oeffnen

      Configuration conf = ConfigurationManager.OpenExeConfiguration(executable);
      // Only a section named BTNetSection in the exe's config is written. A section found under
      // another name leaves el null, which gives NotSupportedException.
      BasisConfigurationSection el = conf.Sections[KonfigurationStrings.BTNetSection] as BasisConfigurationSection;
      if (el == null)
      {
        throw new NotSupportedException("Speichern wird in dieser Konstellation nicht unterstützt");
      }
      el.Konfigurationen = s_btNetSection.Konfigurationen;

      // forceSaveAll true writes even if nothing is marked modified. RefreshSection makes the next
      // GetSection read the file again.
      conf.Save(ConfigurationSaveMode.Minimal, true);
      ConfigurationManager.RefreshSection(KonfigurationStrings.BTNetSection);
    }

    public static bool IsWeb
    {
      get
      {
        // True when a request context exists, or when the AppDomain's config file is named
        // web.config (compared case-insensitively).
        return IsWebContextDefiniert() || IsWebConfig();
      }
    }

    private static bool IsWebContextDefiniert()
    {
      return HttpContext.Current != null;
    }

    private static bool IsWebConfig()
    {
      return Path.GetFileName(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile).Equals("web.config", System.StringComparison.CurrentCultureIgnoreCase);
    }

    private static void initFileWatcher()
    {
      //FileSystemWatcher zum überwachen des Configfiles initialisieren
      string pfadZurConfig = getPfadZurConfig();
      s_configFileWatcher = new System.IO.FileSystemWatcher(Path.GetDirectoryName(pfadZurConfig), Path.GetFileName(pfadZurConfig));

      s_configFileWatcher.BeginInit();
      s_configFileWatcher.IncludeSubdirectories = false;
      s_configFileWatcher.NotifyFilter = NotifyFilters.LastWrite;
      s_configFileWatcher.EnableRaisingEvents = true;
      s_configFileWatcher.Changed += new FileSystemEventHandler(s_configFileWatcher_Changed);
      s_configFileWatcher.EndInit();
    }


    /// <summary>
    /// This handler runs on the watcher's event thread. It clears the cached section, reloads it
    /// into s_btNetSection, then notifies subscribers. Errors, including those thrown by
    /// subscribers, are swallowed. A Save also writes the file and so triggers this handler.
    /// </summary>
    private static void s_configFileWatcher_Changed(object sender, FileSystemEventArgs e)
    {
      try
      {
        //Cache löschen
        ConfigurationManager.RefreshSection(KonfigurationStrings.BTNetSection);
        LoadBTNetSection();

        //Event auslösen
        if (KonfigurationDateiGeaendert != null)
        {
          KonfigurationDateiGeaendert();
        }
      }
      catch (Exception)
      {
        //Fehler beim Überwachen der Configdatei. Nichts tun.
      }
    }

    /// <summary>
    /// The null initializer runs before the static constructor body, so the watcher created there
    /// is not overwritten.
    /// </summary>
    private static FileSystemWatcher s_configFileWatcher = null;

    /// <summary>
    /// This throws for web hosts; the static constructor calls it only outside the web.
    /// </summary>
    private static string getPfadZurConfig()
    {
      if (IsWeb)
      {
        throw new NotSupportedException("Im Web nicht supported");
      }

      //Config oeffnen
      return ConfigurationManager.OpenExeConfiguration(AppInfo.ExecutablePath).FilePath;
    }
  }
}
