/*
 * Caches the settings of an MX extender as typed properties, each keyed by its own name through
 * PropNameToSettingKey and read or written through BaseSettings. The constructor starts a
 * long-running loop that takes queued setting keys one at a time. For each key it resets the
 * owning extender's SettingsResponseEvent, requests the setting, and waits up to 120 ms for that
 * event before taking the next, so requests are sent one after another.
 */
using System.Threading;
using System.Threading.Tasks;

namespace KVM.Protocol.Classes.Extender.MX
{
    /// <summary>
    /// Class to handle all settings requests and commands. While a request is pending blocks all further requests
    /// </summary>
    internal class MXSettings: BaseSettings
    {

        /// <summary>
        /// Milliseconds per request wait; a device that never answers delays each queued key by 120
        /// ms.
        /// </summary>
        private const int c_SettingsResponseTimeout = 120;

        public MXSettings( BaseMXKvmExtender extender ) : base( extender ) 
        {
            // Starts a reader loop on a thread of its own (not the pool's), one loop per instance.
            // It ends when the manager removes the extender.
            Task.Factory.StartNew(SettingsReader, TaskCreationOptions.LongRunning);
        }

#region UM_Settings
        /// <summary>
        /// Every property here derives its key from the property name, unlike the scalable settings
        /// class, which also uses fixed key constants.
        /// </summary>
        public bool UsbHidMode
        {
            get => ReadSetting<bool>(PropNameToSettingKey(nameof(UsbHidMode)) );
            set => StoreSetting<bool>(PropNameToSettingKey(nameof(UsbHidMode)), value);
        }

        public bool UsbSaveFeature
        {
            get => ReadSetting<bool>(PropNameToSettingKey(nameof(UsbSaveFeature)) );
            set => StoreSetting<bool>(PropNameToSettingKey(nameof(UsbSaveFeature)), value);
        }

        public string MyName
        {
            get => ReadSetting<string>(PropNameToSettingKey(nameof(MyName)) );
            set => StoreSetting<string>(PropNameToSettingKey(nameof(MyName)), value);
        }

        /// <summary>
        /// Write-only: with no getter, the value can be stored but not read back through this
        /// class.
        /// </summary>
        public bool CheckFiberLinkStatus
        {
            set => StoreSetting<bool>(PropNameToSettingKey(nameof(CheckFiberLinkStatus)), value);
        }

        public bool UsbRemoteWakeup
        {
            get => ReadSetting<bool>(PropNameToSettingKey(nameof(UsbRemoteWakeup)) );
            set => StoreSetting<bool>(PropNameToSettingKey(nameof(UsbRemoteWakeup)), value);
        }

        public uint UsbFallback
        {
            get => ReadSetting<uint>(PropNameToSettingKey(nameof(UsbFallback)) );
            set => StoreSetting<uint>(PropNameToSettingKey(nameof(UsbFallback)), value);
        }

        public bool ShareAnyKey
        {
            get => ReadSetting<bool>(PropNameToSettingKey(nameof(ShareAnyKey)));
            set => StoreSetting<bool>(PropNameToSettingKey(nameof(ShareAnyKey)), value);
        }

        public bool UsbHidAbsolute
        {
            get => ReadSetting<bool>(PropNameToSettingKey(nameof(UsbHidAbsolute)) );
            set => StoreSetting<bool>(PropNameToSettingKey(nameof(UsbHidAbsolute)), value);
        }

        public bool FreezLastImage
        {
            get => ReadSetting<bool>(PropNameToSettingKey(nameof(FreezLastImage)) );
            set => StoreSetting<bool>(PropNameToSettingKey(nameof(FreezLastImage)), value);
        }


        public bool UsbCompatibilityMode
        {
            get => ReadSetting<bool>(PropNameToSettingKey(nameof(UsbCompatibilityMode)) );
            set => StoreSetting<bool>(PropNameToSettingKey(nameof(UsbCompatibilityMode)), value);
        }

        public uint MouseXSpeed
        {
            get => ReadSetting<uint>(PropNameToSettingKey(nameof(MouseXSpeed)) );
            set => StoreSetting<uint>(PropNameToSettingKey(nameof(MouseXSpeed)), value);
        }

        public uint MouseYSpeed
        {
            get => ReadSetting<uint>(PropNameToSettingKey(nameof(MouseYSpeed)) );
            set => StoreSetting<uint>(PropNameToSettingKey(nameof(MouseYSpeed)), value);
        }
        public uint SyncStrength
        {
            get => ReadSetting<uint>(PropNameToSettingKey(nameof(SyncStrength)) );
            set => StoreSetting<uint>(PropNameToSettingKey(nameof(SyncStrength)), value);
        }

        public uint MyIp
        {
            get => ReadSetting<uint>(PropNameToSettingKey(nameof(MyIp)) );
            set => StoreSetting<uint>(PropNameToSettingKey(nameof(MyIp)), value);
        }

#endregion

        /// <summary>
        /// Same loop as in the scalable settings class but cast to BaseMXKvmExtender. It sleeps 10
        /// ms when idle and exits once the extender's Removed token is cancelled.
        /// </summary>
        private void SettingsReader()
        {
            while (!_extender.Removed.IsCancellationRequested)
            {
                if (_extender == null || _settingsToRead.Count <= 0)
                {
                    Thread.Sleep(10);
                    continue;
                }
                var ext = (BaseMXKvmExtender)_extender;
                string settingName = _settingsToRead.Take();
                // Reset first so that a signal from an earlier response cannot end the wait before
                // this request is answered.
                ext.SettingsResponseEvent.Reset();
                ext.RequestSetting(settingName);
                // Moves on to the next key after 120 ms whether or not a response arrived.
                ext.SettingsResponseEvent.WaitOne(c_SettingsResponseTimeout);
            }
        }
    }
}
