/*
 * Holds an editable copy of the general application settings for the settings screen.
 * ReloadSettings copies GlobalSettings.Current (and the applied theme) into private fields through
 * the public setters, the view edits those fields, and SaveSettings writes them back and persists
 * them; Cancel, and declining a restart prompt, both call ReloadSettings to throw the edits away.
 * A few properties act at once instead of waiting for a save: the network interface writes through
 * to GlobalSettings, grid preview switches every local extender's auto refresh, and the two USB
 * share modes switch each other off. The remaining commands import and export settings files,
 * reset to defaults, trigger extender discovery and binding, push an IP configuration to all
 * extenders and send a test mail.
 */
using KVM.GUI.Enumerations;
using KVM.GUI.Localization;
using KVM.GUI.Utils;
using KVM.Protocol;
using KVM.Protocol.Classes.Extender;
using log4net;
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using KVM.Utilities.Extensions;
using KVM.GUI.Properties;
using KVM.Utilities;
using System.ComponentModel;

namespace KVM.GUI.ViewModel
{
    class GeneralSettingsViewModel : KvmViewModelBase
    {
        private static Version _kvmManVersion = Assembly.GetExecutingAssembly().GetName().Version;
        private static String _kvmManVersionDisplayName = string.Format("{0}.{1}.{2}", _kvmManVersion.Major, _kvmManVersion.Minor, _kvmManVersion.Build);
        private static String _kvmManFullVersionDisplayName = string.Format("{0}.{1}", _kvmManVersionDisplayName, _kvmManVersion.Revision);
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region VMData

        /// <summary>
        /// IP address of the chosen network interface, or null when the interface name stored in
        /// the settings could not be resolved in the constructor.
        /// </summary>
        private IPAddress _selectedNetworkInterface;
        

        /// <summary>
        /// From here down the fields are an edit buffer: setters change only these, SaveSettings
        /// copies them into GlobalSettings.Current, and ReloadSettings overwrites them from it.
        /// </summary>
        private bool _isextenderautoenabled;
        private bool _isusersystemenabled;
        private int _loginttl;
        private bool _islegacysystemanabled;
        private bool _enablePerformanceLogging;
        private int _extenderttl;
        private int _extenderttltimerintervall;
        private bool _ishideinactiveextendersenabled;
        private bool _isrestorelastconnectionenabled;
        private bool _enableUSBHIDShareMode;
        private bool _enableUSB2ShareMode;
        private bool _enableGirdPreview;
        
        private ExtendersViewLayoutType _defaultextendersviewlayout;
        /// <summary>
        /// Written by the DefaultLanguage setter and compared by SaveSettings with the stored
        /// language code to decide whether a restart is needed; the DefaultLanguage getter reads
        /// GlobalSettings rather than this field.
        /// </summary>
        private System.Globalization.CultureInfo _defaultlanguage;
        private KvmTheme _selectedtheme;
        private bool _enableCopyAppToFactory;
        private String _slaveIP;
        private String _masterIP;

        /// <summary>
        /// The SendMail command reads these buffered values directly, so a test mail uses whatever
        /// is typed even before it is saved.
        /// </summary>
        private bool _enableMailAlert;
        private String _SMTPServer;
        private int _SMTPPort;
        private String _senderMail;
        private String _eMailPW;
        private String _mailTarget;

        public override string VmName
        {
            get { return Strings.SidebarGeneralSettings; }
        }
        #endregion

        #region CTOR

        public GeneralSettingsViewModel()
        {
            // Loads through the property setters, so building this view model already runs their
            // side effects, such as setting auto refresh on every local extender.
            ReloadSettings();
            try
            {
                // Any failure while mapping the stored interface name to an address is swallowed
                // and leaves no selection, so construction itself does not fail.
                _selectedNetworkInterface = UDPWraper.GetIPFromInterface(GlobalSettings.Current.NetworkInterfaceName);
            }
            catch
            {
                _selectedNetworkInterface = null;
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Built anew on each read; keys follow the order of Enum.GetValues and each value is the
        /// localized display name looked up in the Strings resources.
        /// </summary>
        public static Dictionary<ExtendersViewLayoutType, String> ExtendersViewLayoutTypeEnumValues
        {
            get
            {
                Dictionary<ExtendersViewLayoutType, String> result = new Dictionary<ExtendersViewLayoutType, String>();
                foreach (ExtendersViewLayoutType layout in Enum.GetValues(typeof(ExtendersViewLayoutType)).Cast<ExtendersViewLayoutType>())
                {
                    result.Add(layout, layout.GetLocalizedEnumValueDisplayName(typeof(Strings)));
                }
                return result;
            }
        }

        /// <summary>
        /// Filters the configured PossibleLanguages down to cultures known to the system, matched
        /// by name without regard to case; e.g. a configured list of "de-DE" and "xx-YY" yields
        /// only de-DE and logs a warning for "xx-YY".
        /// </summary>
        public static IEnumerable<System.Globalization.CultureInfo> DefaultLanguageListValues
        {
            get
            {
                List<System.Globalization.CultureInfo> result = new List<System.Globalization.CultureInfo>();
                try
                {
                    System.Globalization.CultureInfo[] allCultures = System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.AllCultures);

                    System.Collections.Specialized.StringCollection possibleLanguages =
                    Properties.Settings.Default.PossibleLanguages;
                    if (possibleLanguages != null && possibleLanguages.Count > 0)
                    {
                        foreach (String lang in possibleLanguages)
                        {
                            if (allCultures.Any(c => c.Name.Equals(lang, StringComparison.InvariantCultureIgnoreCase)))
                            {
                                result.Add(System.Globalization.CultureInfo.GetCultureInfo(lang));
                            }
                            else
                            {
                                _logger.WarnFormat("Language not installed: {0}", lang);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
                finally
                {
                    // Runs even after an exception, so the list is never empty: with no configured
                    // languages, none installed, or an error, en-GB is the single entry.
                    if (result.Count == 0)
                    {
                        result.Add(System.Globalization.CultureInfo.GetCultureInfo("en-GB"));
                    }
                }
                return result;
            }
        }

        public static String BuildVersion
        {
            get
            {
                return _kvmManVersionDisplayName;
            }
        }

        public static String BuildFullVersion
        {
            get
            {
                return _kvmManFullVersionDisplayName;
            }
        }

        public IList<IPAddress> AvailableNetworkInterfaces
        {
            get
            {
                // Queried from UDPWraper on every read, so the list reflects the interfaces
                // present at that moment.
                return UDPWraper.GetAddressList();
            }
        }

        public IPAddress SelectedNetworkInterface
        {
            get
            {
                return _selectedNetworkInterface;
            }
            // Takes effect on selection, not on SaveSettings: the interface id is written straight
            // into GlobalSettings and a restart prompt is shown, whose answer is not used here;
            // ReloadSettings does not touch this value, so Cancel does not undo it.
            set
            {
                _selectedNetworkInterface = value;
                GlobalSettings.Current.NetworkInterfaceName = UDPWraper.GetInterfaceIDFromIP(_selectedNetworkInterface);
                RaisePropertyChanged("SelectedNetworkInterface");
                NavigationService.ShowApplicationRestartMessageBox();
            }
        }

        /// <summary>
        /// Returns a BackgroundWorker completion handler that ignores the worker's result and shows
        /// the network interface error dialog over the main window, with this view model passed to
        /// it.
        /// </summary>
        public RunWorkerCompletedEventHandler GetNetworkInterfaceErrorHandler()
        {
            return new RunWorkerCompletedEventHandler(delegate (object sender, RunWorkerCompletedEventArgs args)
            {
                NavigationService.ShowNetworkInterfaceErrorMessageBox(Application.Current.MainWindow, this);
            });
        }

        public uint PCIPAdress { get; set; }

        /// <summary>
        /// Assigns through the public setters so PropertyChanged fires and bound controls refresh.
        /// Setter side effects run too, and order matters for the USB modes: if both are stored as
        /// true, the HID setter clears USB2, then the USB2 setter sets USB2 and clears HID, so USB2
        /// wins.
        /// </summary>
        private void ReloadSettings()
        {
            IsExtenderAutoAddEnabled = GlobalSettings.Current.ExtenderAutoAdd;
            IsUserSystemEnabled = GlobalSettings.Current.UserSystemEnabled;
            LoginTTL = GlobalSettings.Current.LoginTTL;
            IsLegacySystemEnabled = GlobalSettings.Current.EnableLegacyUpdate;
            ExtenderTTL = GlobalSettings.Current.ExtenderTTL;
            ExtenderTTLTimerIntervall = GlobalSettings.Current.ExtenderTTLTimerIntervall;
            IsHideInactiveExtendersEnabled = GlobalSettings.Current.HideInactiveExtenders;
            IsRestoreLastConnectionEnabled = GlobalSettings.Current.RestoreLastConnection;
            EnableGridPreview = GlobalSettings.Current.EnableGridPreview;

            DefaultExtendersViewLayoutType = GlobalSettings.Current.DefaultExtendersViewLayoutType;
            // GetCultureInfo throws CultureNotFoundException for an unknown code, which would
            // escape from the constructor; a null culture would be ignored by the setter.
            DefaultLanguage = System.Globalization.CultureInfo.GetCultureInfo(GlobalSettings.Current.DefaultLanguageCode);
            // Taken from the theme currently applied, not from GlobalSettings, so SaveSettings can
            // detect a theme change by comparing against it.
            SelectedTheme = KvmTheme.SelectedTheme;
            EnablePerformanceLogging = GlobalSettings.Current.EnablePerformanceLogging;
            EnableUSBHIDShareMode = GlobalSettings.Current.EnableUSBHIDSharing;
            EnableUSB2ShareMode = GlobalSettings.Current.EnableUSB2Sharing;
            IsCopyAppToFactoryEnabled = GlobalSettings.Current.EnableCopyAppToFactory;

            MasterIP = GlobalSettings.Current.MasterIP;
            SlaveIP = GlobalSettings.Current.SlaveIP;

            EnableMailAlert = GlobalSettings.Current.EnableMailAlert;
            SMTPServer=GlobalSettings.Current.SMTPServer;
            SMTPPort = GlobalSettings.Current.SMTPPort;
            SenderEmail = GlobalSettings.Current.SenderEmail;
            EmailPW = GlobalSettings.Current.EmailPW;
            MailTarget = GlobalSettings.Current.EmailTargets;
        }

        public String SlaveIP
        {
            get
            {
                return _slaveIP;
            }
            set
            {
                // Set only stores and notifies when the value differs, so reloading an unchanged
                // setting raises no PropertyChanged.
                Set(ref _slaveIP, value);
            }
        }
        public String MasterIP
        {
            get
            {
                return _masterIP;
            }
            set
            {
                Set(ref _masterIP, value);
            }
        }
        public bool IsCopyAppToFactoryEnabled
        {
            get
            {
                return _enableCopyAppToFactory;
            }
            set
            {
                Set(ref _enableCopyAppToFactory, value);
            }
        }
        public bool IsExtenderAutoAddEnabled
        {
            get
            {
                return _isextenderautoenabled;
            }
            set
            {
                Set(ref _isextenderautoenabled, value);
            }
        }
        public bool IsUserSystemEnabled
        {
            get
            {
                return _isusersystemenabled;
            }
            set
            {
                Set(ref _isusersystemenabled, value);
            }
        }
        public int LoginTTL
        {
            get
            {
                return _loginttl;
            }
            set
            {
                Set(ref _loginttl, value);
            }
        }
        public bool IsLegacySystemEnabled
        {
            get
            {
                return _islegacysystemanabled;
            }
            set
            {
                Set(ref _islegacysystemanabled, value);
            }
        }
        public bool EnablePerformanceLogging
        {
            get
            {
                return _enablePerformanceLogging;
            }
            set
            {
                Set(ref _enablePerformanceLogging, value);
            }
        }
        public int ExtenderTTL
        {
            get
            {
                return _extenderttl;
            }
            set
            {
                Set(ref _extenderttl, value);
                RaisePropertyChanged("ExtenderTTL");
            }
        }
        public int ExtenderTTLTimerIntervall
        {
            get
            {
                return _extenderttltimerintervall;
            }
            set
            {
                Set(ref _extenderttltimerintervall, value);
                RaisePropertyChanged("ExtenderTTLTimerIntervall");
            }
        }
        public bool IsHideInactiveExtendersEnabled
        {
            get
            {
                return _ishideinactiveextendersenabled;
            }
            set
            {
                Set(ref _ishideinactiveextendersenabled, value);
            }
        }

        public bool EnableMailAlert
        {
            get
            {
                return _enableMailAlert;
            }
            set
            {
                Set(ref _enableMailAlert, value);
            }
        }
        public String SMTPServer
        {
            get
            {
                return _SMTPServer;
            }
            set
            {
                Set(ref _SMTPServer, value);
            }
        }
        public int SMTPPort
        {
            get
            {
                return _SMTPPort;
            }
            set
            {
                Set(ref _SMTPPort, value);
            }
        }
        public String SenderEmail
        {
            get
            {
                return _senderMail;
            }
            set
            {
                Set(ref _senderMail, value);
            }
        }

        public String EmailPW
        {
            get
            {
                return _eMailPW;
            }
            set
            {
                Set(ref _eMailPW, value);
            }
        }
        public String MailTarget
        {
            get
            {
                return _mailTarget;
            }
            set
            {
                Set(ref _mailTarget, value);
            }
        }



        public bool EnableGridPreview
        {
            get
            {
                return _enableGirdPreview;
            }
            set
            {
                // Applies immediately to every local extender, before any save; Cancel restores
                // the stored value because ReloadSettings goes back through this setter.
                foreach (LocalExtenderViewModel localExtender in GetUIExtenderManager().GetLocalExtenderModels())
                {
                    if(value == true)
                    {
                        localExtender.AutoRefreshPreviewImage = true;
                    }
                    else
                    {
                        localExtender.AutoRefreshPreviewImage = false;
                    }
                }
                Set(ref _enableGirdPreview, value);
            }
        }

        public bool IsRestoreLastConnectionEnabled
        {
            get
            {
                return _isrestorelastconnectionenabled;
            }
            set
            {
                Set(ref _isrestorelastconnectionenabled, value);
            }
        }

        public bool EnableUSBHIDShareMode
        {
            get
            {
                return _enableUSBHIDShareMode;
            }
            set
            {
                Set(ref _enableUSBHIDShareMode, value);
                // The two share modes are mutually exclusive only in the on direction: switching
                // one on switches the other off, while switching one off leaves the other as it
                // is, so both may be off.
                if(value == true)
                {
                    // Set names the change after the calling property, so the other property needs
                    // its own RaisePropertyChanged for the view to update.
                    Set(ref _enableUSB2ShareMode, !value);
                    RaisePropertyChanged("EnableUSB2ShareMode");
                }
            }
        }

        public bool EnableUSB2ShareMode
        {
            get
            {
                return _enableUSB2ShareMode;
            }
            set
            {
                Set(ref _enableUSB2ShareMode, value);
                if (value == true)
                {
                    Set(ref _enableUSBHIDShareMode, !value);
                    RaisePropertyChanged("EnableUSBHIDShareMode");
                }
            }
        }

        public String NetworkSettingsMessage
        {
            get
            {
                // Resolved from SimpleIoc on every read, so the text follows the manager's current
                // Info.
                return SimpleIoc.Default.GetInstance<ExtenderNetworkSettingsManager>().Info;
            }
        }
        public ExtendersViewLayoutType DefaultExtendersViewLayoutType
        {
            get
            {
                return _defaultextendersviewlayout;
            }
            set
            {
                Set(ref _defaultextendersviewlayout, value);
            }
        }

        /// <summary>
        /// Hides developer-only controls when the settings are in release mode.
        /// </summary>
        public Visibility CollapsedIfRelease
        {
            get
            {
                if (GlobalSettings.Current.ReleaseMode)
                    return Visibility.Collapsed;
                
                else
                    return Visibility.Visible;
            }
        }

        public System.Globalization.CultureInfo DefaultLanguage
        {
            get
            {
                return System.Globalization.CultureInfo.GetCultureInfo(GlobalSettings.Current.DefaultLanguageCode);
            }
            set
            {
                if (value != null)
                {
                    Set(ref _defaultlanguage, value);
                }
            }
        }
        public KvmTheme SelectedTheme
        {
            get
            {
                return _selectedtheme;
            }
            set
            {
                Set(ref _selectedtheme, value);
            }
        }

        public List<KvmTheme> Themes
        {
            get
            {
                // ResetToDefaultsSettingCommand treats the first theme in this list as the default
                // one.
                return KvmTheme.Themes;
            }
        }

        /// <summary>
        /// Refreshes extender status, then opens a 1600x800 dialog with all known and all
        /// associated extenders; the new association lists are applied only when the dialog returns
        /// true, otherwise nothing changes.
        /// </summary>
        public AlneVanCommand OpenExtenderToManagerBindingWindowCommand
        {
            get
            {
                return new AlneVanCommand(
                    "network",
                    delegate ()
                    {
                        IExtenderService es = ServiceLocator.Current.GetInstance<IExtenderService>();
                        if (es != null)
                        {
                            es.BroadcastStatusRequest();
                        }
                        var allExtenders = es.AllExtenders;

                        var associatedExtenders = es.AssociatedExtenders;

                        ExtenderManagerBindingViewModel emb = new ExtenderManagerBindingViewModel(allExtenders, associatedExtenders);

                        if (NavigationService.OpenDialogWindow(emb, true, true, 1600, 800))
                        {
                            es.ResetAssociatedExtenders(emb.AssociatedExtenders, emb.AvailableExtenders);
                        }
                    },
                    delegate ()
                    {
                        // Uses the buffered auto-add flag, so unticking auto add enables this
                        // command before the settings are saved.
                        return !IsExtenderAutoAddEnabled;
                    }
                );
            }
        }

        /// <summary>
        /// Auto add, language and theme changes each need a restart; the user is asked at most
        /// once, and declining discards every edit through ReloadSettings without writing anything.
        /// Otherwise all buffered values are copied into GlobalSettings, timers and layout are
        /// refreshed only for the values that changed, language and theme are applied, and a
        /// shutdown follows when a restart was accepted.
        /// </summary>
        public AlneVanCommand SaveSettings
        {
            get
            {
                return new AlneVanCommand(
                    "settings",
                    delegate ()
                    {
                        bool restartApplication = false;

                        if (GlobalSettings.Current.ExtenderAutoAdd != _isextenderautoenabled)
                        {
                            if (!NavigationService.ShowApplicationRestartMessageBox())
                            {
                                ReloadSettings();
                                return;
                            }
                            _logger.Info("Application is shutting down - ExtenderAutoAdd setting changed");
                            restartApplication = true;
                        }  

                        // Compares the culture of the stored code with the buffered one; a restart
                        // already accepted for auto add is reused instead of asking again.
                        if (System.Globalization.CultureInfo.GetCultureInfo(GlobalSettings.Current.DefaultLanguageCode) != _defaultlanguage)
                        {
                            if(!restartApplication)
                            {
                                if (!NavigationService.ShowApplicationRestartMessageBox())
                                {
                                    ReloadSettings();
                                    return;
                                }
                                restartApplication = true;
                            }
                            _logger.Info("Application is shutting down - Language changed");
                        }

                        if (SelectedTheme != KvmTheme.SelectedTheme)
                        {
                            if (!restartApplication)
                            {
                                if (!NavigationService.ShowApplicationRestartMessageBox())
                                {
                                    ReloadSettings();
                                    return;
                                }
                                restartApplication = true;
                            }
                            _logger.Info("Application is shutting down - Theme changed");
                        }

                        GlobalSettings.Current.EnableCopyAppToFactory = _enableCopyAppToFactory;
                        GlobalSettings.Current.ExtenderAutoAdd = _isextenderautoenabled;
                        GlobalSettings.Current.UserSystemEnabled = _isusersystemenabled;
                        GlobalSettings.Current.LoginTTL = _loginttl;
                        GlobalSettings.Current.EnableLegacyUpdate = _islegacysystemanabled;
                        GlobalSettings.Current.ExtenderTTL = _extenderttl;
                        GlobalSettings.Current.EnablePerformanceLogging = _enablePerformanceLogging;
                        GlobalSettings.Current.EnableUSBHIDSharing = _enableUSBHIDShareMode;
                        GlobalSettings.Current.EnableUSB2Sharing = _enableUSB2ShareMode;
                        GlobalSettings.Current.EnableGridPreview = this._enableGirdPreview;
                        GlobalSettings.Current.MasterIP=_masterIP;
                        GlobalSettings.Current.SlaveIP = _slaveIP;

                        GlobalSettings.Current.EnableMailAlert = _enableMailAlert;
                        GlobalSettings.Current.SMTPServer = _SMTPServer;
                        GlobalSettings.Current.SMTPPort = _SMTPPort;
                        GlobalSettings.Current.SenderEmail = _senderMail;
                        GlobalSettings.Current.EmailPW = _eMailPW;
                        GlobalSettings.Current.EmailTargets = _mailTarget;

                        // Compared before assigning, so the extender TTL timers are reset only
                        // when the interval really changes.
                        if (GlobalSettings.Current.ExtenderTTLTimerIntervall != _extenderttltimerintervall)
                        {
                            GlobalSettings.Current.ExtenderTTLTimerIntervall = _extenderttltimerintervall;
                            KvmProtocol.ExtenderManager.ResetExtendersTTLTimerIntervall();
                        }
                        if (GlobalSettings.Current.HideInactiveExtenders != _ishideinactiveextendersenabled)
                        {
                            GlobalSettings.Current.HideInactiveExtenders = _ishideinactiveextendersenabled;
                            // Requests a layout refresh because hiding or showing inactive
                            // extenders changes what the extender views show.
                            GetUIExtenderManager().UpdateLayoutRequested(this, new Utilities.UpdateUILayoutEventArgs(true, true));
                        }
                        GlobalSettings.Current.RestoreLastConnection = _isrestorelastconnectionenabled;
                        GlobalSettings.Current.DefaultExtendersViewLayoutType = _defaultextendersviewlayout;

                        // Applied from the buffered culture, so the stored language follows the
                        // edit even though a restart is needed for it to show.
                        ViewModelLocator.SetApplicationLanguage(_defaultlanguage.IetfLanguageTag);
                        KvmTheme.SelectedTheme = SelectedTheme;

                        if (restartApplication)
                        {
                            Application.Current.Shutdown();
                        }

                        // Reloading after the writes makes the buffer match what GlobalSettings
                        // now holds before it is saved.
                        ReloadSettings();
                        GlobalSettings.Save();
                        System.Windows.Forms.MessageBox.Show("General Settings have been saved!");
                    }
                );
            }
        }

        /// <summary>
        /// Discards unsaved edits by reloading from GlobalSettings; the network interface selection
        /// is not part of that reload.
        /// </summary>
        public AlneVanCommand CancelSave
        {
            get
            {
                return new AlneVanCommand(
                    "settings",
                    delegate ()
                    {
                        ReloadSettings();
                    }
                );
            }
        }

        /// <summary>
        /// Input for SetNewID; it is accepted only when exactly 12 characters long, with no check
        /// on which characters they are.
        /// </summary>
        public string NewID
        {
            get;
            set;
        }
        public AlneVanCommand SetNewID
        {
            get
            {
                // Runs on each read of this property, so every time the binding fetches the
                // command the buffer is reloaded from GlobalSettings.
                ReloadSettings();
                return new AlneVanCommand(
                    "settings",
                    delegate ()
                    {
                        if (NewID != null && NewID.Length == 12)
                        {
                            // The cast needs the registered IExtenderService to be a
                            // KvmExtenderManager; any other implementation makes it throw
                            // InvalidCastException.
                            KvmExtenderManager eM = (KvmExtenderManager)ServiceLocator.Current.GetInstance<IExtenderService>();
                            eM.SetNewMac(NewID);
                        }
                        else
                        {
                            System.Windows.Forms.MessageBox.Show("ID must be 12 char long", "ERROR", System.Windows.Forms.MessageBoxButtons.OK);
                        }
                    }
                );
            }
        }

        public AlneVanCommand SearchForNewExtendersCommand
        {
            get
            {
                return new AlneVanCommand(
                    "settings",
                    delegate ()
                    {
                        IExtenderService es = ServiceLocator.Current.GetInstance<IExtenderService>();
                        // The null-conditional call makes the command do nothing when no extender
                        // service is registered.
                        es?.BroadcastStatusRequest();
                    }
                );
            }
        }

        /// <summary>
        /// IP configuration pushed to all extenders; SetIpConfigOnAllExtenders acts only on values
        /// up to 2.
        /// </summary>
        public uint IpConfig { get; set; } = 0;

        public AlneVanCommand SetIpConfigOnAllExtenders
        {
            get
            {
                return new AlneVanCommand(
                    "settings",
                    delegate ()
                    {
                        // Being unsigned, IpConfig can only fail this check by exceeding 2; for
                        // example 3 changes no extender and shows nothing.
                        if (IpConfig >= 0 && IpConfig <= 2)
                        {
                            // Sets the same value on the underlying extender of every local and
                            // every remote view model.
                            foreach (LocalExtenderViewModel localExtender in GetUIExtenderManager().GetLocalExtenderModels())
                            {
                                localExtender.BaseKvmExtender.IpConfig = IpConfig;
                            }
                            foreach (RemoteExtenderViewModel remoteExtender in GetUIExtenderManager().GetRemoteExtenderModels())
                            {
                                remoteExtender.BaseKvmExtender.IpConfig = IpConfig;
                            }
                        }
                    }
                );
            }
        }

        public AlneVanCommand ResetToDefaultsSettingCommand
        {
            get
            {
                return new AlneVanCommand(
                    "settings",
                    delegate ()
                    {
                        String path = GlobalSettings.GetSettingsFilePath("settings.xml");
                        // Nothing happens, not even a message, when no settings.xml exists at the
                        // settings path.
                        if (System.IO.File.Exists(path))
                        {
                            System.IO.File.Delete(path);
                            GlobalSettings.ResetToDefault();
                            bool languageChanged = false;
                            // Detects whether the defaults differ from the current language or
                            // theme; the flag below covers both cases and decides between a
                            // restart prompt and a plain message.
                            if (System.Globalization.CultureInfo.GetCultureInfo(GlobalSettings.Current.DefaultLanguageCode) != _defaultlanguage ||
                                GlobalSettings.Current.DefaultTheme != KvmTheme.SelectedTheme.Name)
                            {
                                // Sets the field and the applied theme to the first theme;
                                // ReloadSettings reads the applied theme, so it then shows the
                                // same one.
                                _selectedtheme = Themes.First();
                                KvmTheme.SelectedTheme = Themes.First();
                                languageChanged = true;
                            }
                            
                            ReloadSettings();
                            
                            if (languageChanged)
                            {
                                if (NavigationService.ShowApplicationRestartMessageBox())
                                {
                                    Application.Current.Shutdown();
                                }
                            }
                            else
                            {
                                NavigationService.ShowMessageBox(
                                        Strings.ResetToDefaultMsgBox,
                                        "Reset Settings", KvmMessageBoxButtons.Ok);
                            }

                        }
                    }
                );
            }
        }

        public AlneVanCommand LoadGeneralSettingsCommand
        {
            get
            {
                return new AlneVanCommand(
                    "settings",
                    delegate ()
                    {
                        System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
                        dialog.Title = Strings.LoadGeneralSettings;
                        dialog.Filter = "xml files (*.xml)|*.xml";
                        dialog.CheckFileExists = true;

                        if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            // Only GlobalSettings is loaded; this buffer is not reloaded, so if
                            // the restart is declined the screen keeps showing the previous values
                            // until the next reload.
                            GlobalSettings.Load(dialog.FileName);
                            if (NavigationService.ShowApplicationRestartMessageBox())
                            {
                                Application.Current.Shutdown();
                            }
                        }
                    }
                );
            }
        }

        public AlneVanCommand LoadExtenderSettingsCommand
        {
            get
            {
                return new AlneVanCommand(
                    "settings",
                    delegate ()
                    {
                        System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
                        dialog.Title = Strings.LoadGeneralSettings;
                        dialog.Filter = "zip files (*.zip)|*.zip";
                        dialog.CheckFileExists = true;

                        if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            // Imports the chosen zip into the extender settings and then offers a
                            // restart, in the same way as loading general settings.
                            GlobalSettings.ImportExtenderSettings(dialog.FileName);
                            if (NavigationService.ShowApplicationRestartMessageBox())
                            {
                                Application.Current.Shutdown();
                            }
                        }
                    }
                );
            }
        }


        public AlneVanCommand SaveGeneralSettingsCommand
        {
            get
            {
                return new AlneVanCommand(
                    "settings",
                    delegate ()
                    {
                        System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();
                        dialog.Title = Strings.SaveGeneralSettings;
                        dialog.Filter = "xml files (*.xml)|*.xml";
                        dialog.CheckPathExists = true;

                        if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            // Writes what GlobalSettings currently holds to the chosen path;
                            // unsaved edits on this screen are not included.
                            GlobalSettings.Save(dialog.FileName);
                        }
                    }
                );
            }
        }
        public AlneVanCommand SaveExtenderSettingsCommand
        {
            get
            {
                return new AlneVanCommand(
                    "settings",
                    delegate ()
                    {
                        System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();
                        dialog.Title = Strings.SaveGeneralSettings;
                        dialog.Filter = "zip files (*.zip)|*.zip";
                        dialog.CheckPathExists = true;

                        if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            // Exports the extender settings to the chosen zip; unlike SaveSettings
                            // it changes nothing in this view model.
                            GlobalSettings.ExportExtenderSettings(dialog.FileName);
                        }
                    }
                );
            }
        }

        public AlneVanCommand SendMail
        {
            get
            {
                return new AlneVanCommand(
                    "settings",
                    delegate ()
                    {
                       // Sends with the buffered server, port, sender, target and password values;
                       // any exception from Mail.SendMail is not caught here.
                       KVM.Utilities.Mail.SendMail(SMTPServer, SMTPPort, SenderEmail, MailTarget, EmailPW, "KVM Extender Test Mail");
                    }
                );
            }
        }
        #endregion
    }
}
