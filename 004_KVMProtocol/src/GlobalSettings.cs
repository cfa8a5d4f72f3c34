using KVM.GUI.Enumerations;
using KVM.Utilities;
using log4net;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace KVM.Protocol
{
    /// <summary>
    /// The manager's settings, one instance for the process, kept as settings.xml in the settings
    /// folder under the user's local application data.
    /// </summary>
    public class GlobalSettings
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string C_SETTINGS_FILENAME = "settings.xml";
        private const string C_SCENARIO_FOLDER = "scenarios";

        private static GlobalSettings _current;

        /// <summary>
        /// Loaded from the settings file on first use; defaults when there is none.
        /// </summary>
        public static GlobalSettings Current
        {
            get
            {
                if (_current == null)
                {
                    Load();
                }
                return _current;
            }
        }

        /// <summary>
        /// %localappdata%/Switching Manager/data, created when missing.
        /// </summary>
        public static string BaseFolderPath
        {
            get
            {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Switching Manager", "data");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        #region Settings
        /// <summary>
        /// The Id of the network interface the extenders are on; empty when none is selected.
        /// </summary>
        public string NetworkInterfaceName { get; set; } = "";

        /// <summary>
        /// The manager's own IPv4 address as ToUInt32 gives it; set when the transport is bound.
        /// </summary>
        [XmlIgnore]
        public uint PCIPAdress { get; set; }

        public string FailoverPeer { get; set; } = "";
        public string MasterIP { get; set; } = "";
        public string SlaveIP { get; set; } = "";
        public string MultiCastGroupStartAddress { get; set; } = "";
        public string MultiCastGroupEndAddress { get; set; } = "";
        public string UpdateImageFolder { get; set; } = Path.Combine(BaseFolderPath, "firmware");
        public string DefaultLanguageCode { get; set; } = "en";
        public string DefaultTheme { get; set; } = "Blue";
        public ExtendersViewLayoutType DefaultExtendersViewLayoutType { get; set; } = ExtendersViewLayoutType.Grid;

        public bool HideInactiveExtenders { get; set; }
        public bool ReleaseMode { get; set; } = true;
        public bool ExtenderAutoAdd { get; set; } = true;
        public bool UserSystemEnabled { get; set; }
        public bool EnableLegacyUpdate { get; set; }
        public bool EnablePerformanceLogging { get; set; }
        public bool EnableUSBHIDSharing { get; set; }
        public bool EnableUSB2Sharing { get; set; }
        public bool EnableGridPreview { get; set; }
        public bool EnableCopyAppToFactory { get; set; }
        public bool RestoreLastConnection { get; set; }
        public bool DhcpOnly { get; set; }

        /// <summary>
        /// Seconds without a status reply after which an extender counts as inactive; 0 turns it off.
        /// </summary>
        public int ExtenderTTL { get; set; } = 30;

        /// <summary>
        /// Seconds between two status requests to each extender.
        /// </summary>
        public int ExtenderTTLTimerIntervall { get; set; } = 5;

        /// <summary>
        /// Minutes a GUI login stays valid.
        /// </summary>
        public int LoginTTL { get; set; } = 30;

        public bool EnableMailAlert { get; set; }
        public string SMTPServer { get; set; } = "";
        public int SMTPPort { get; set; } = 587;
        public string SenderEmail { get; set; } = "";
        public string EmailPW { get; set; } = "";
        public string EmailTargets { get; set; } = "";

        public int BackupTimeHour { get; set; } = 2;
        public int BackupTimeMinute { get; set; }
        public int MaxBackupFileCountSettings { get; set; } = 10;
        public int MaxBackupFileCountDatabase { get; set; } = 10;

        public string RedundancyLicense { get; set; } = "";
        public string NotifyLicense { get; set; } = "";
        public string HealthStateLicense { get; set; } = "";
        public string AllowedEndpointsLicense { get; set; } = "";
        public string APITokenLicense { get; set; } = "";
        public string AllowedAdminsLicense { get; set; } = "";
        public string SwitchingManagerLicense { get; set; } = "";
        #endregion

        #region Files
        public static string GetSettingsFilePath()
        {
            return BaseFolderPath;
        }

        public static string GetSettingsFilePath(string fileName)
        {
            return GetSettingsFilePath(BaseFolderPath, fileName);
        }

        public static string GetSettingsFilePath(string baseFolder, string fileName)
        {
            return Path.Combine(baseFolder, fileName);
        }

        /// <summary>
        /// The folder the connection scenarios are saved in, created when missing.
        /// </summary>
        public static string GetScenarioFilePath()
        {
            string path = GetSettingsFilePath(C_SCENARIO_FOLDER);
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Reads the settings file. Without a file name it reads settings.xml of the settings
        /// folder, where a missing or unreadable file gives the defaults, and writes it when there
        /// is none yet; a given file that cannot be read leaves the current settings.
        /// </summary>
        public static void Load(string file = null)
        {
            bool ownFile = file == null;
            file = file ?? GetSettingsFilePath(C_SETTINGS_FILENAME);
            GlobalSettings loaded = null;
            if (File.Exists(file))
            {
                FileSystemStorageHelper.Load(file, typeof(GlobalSettings), o => loaded = (GlobalSettings)o);
            }
            if (loaded != null || ownFile)
            {
                _current = loaded ?? new GlobalSettings();
            }
            if (ownFile && !File.Exists(file))
            {
                Save(file);
            }
        }

        public static void Save()
        {
            Save(GetSettingsFilePath(C_SETTINGS_FILENAME));
        }

        public static void Save(string file)
        {
            if (!FileSystemStorageHelper.Save(file, typeof(GlobalSettings), Current, null))
            {
                _logger.Error("Settings could not be saved to " + file);
            }
        }

        public static void ResetToDefault()
        {
            _current = new GlobalSettings();
        }

        /// <summary>
        /// Writes the saved extender data of the settings folder (every xml file but the settings)
        /// into one zip file.
        /// </summary>
        public static void ExportExtenderSettings(string file)
        {
            File.Delete(file);
            using (ZipArchive zip = ZipFile.Open(file, ZipArchiveMode.Create))
            {
                foreach (string xml in Directory.GetFiles(BaseFolderPath, "*.xml").Where(f => Path.GetFileName(f) != C_SETTINGS_FILENAME))
                {
                    zip.CreateEntryFromFile(xml, Path.GetFileName(xml));
                }
            }
        }

        /// <summary>
        /// Puts the files of a zip made by ExportExtenderSettings back into the settings folder.
        /// </summary>
        public static void ImportExtenderSettings(string file)
        {
            ZipFile.ExtractToDirectory(file, BaseFolderPath, true);
        }
        #endregion
    }
}
