using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using KVM.Protocol.Classes.Extender.UVX;
using log4net;

namespace KVM.Protocol.Classes.Extender
{
    /// <summary>
    /// Cache of one extender's key/value settings. A read answers from the cache and queues the
    /// key for a request to the device when it is not cached yet (or when a fresh read is forced);
    /// the family's reader sends the queued keys one at a time. A write goes to the cache and to the
    /// device. Replies from the device land in the cache through Update.
    /// </summary>
    public class BaseSettings : INotifyPropertyChanged
    {
        protected static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string RTS_KEY_SAVE = "save_settings_cmd";

        protected BaseKvmExtender _extender;

        protected IDictionary<string, object> _settings = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// Keys waiting to be requested from the device, taken one at a time by the reader.
        /// </summary>
        protected BlockingCollection<string> _settingsToRead = new BlockingCollection<string>();

        /// <summary>
        /// While set, every read queues its key again (UpdateFromExtender).
        /// </summary>
        private bool _forceRead;

        /// <summary>
        /// Raised with the setting key when a value from the device changes the cache.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public BaseSettings(BaseKvmExtender extender)
        {
            _extender = extender;
        }

        /// <summary>
        /// The cached value, or default(T) while none has arrived. A missing key, or any key when
        /// forceread is set, is queued for reading from the device. A cached value of another
        /// numeric or boolean type (an INT setting read as bool, for example) is converted.
        /// </summary>
        protected virtual T ReadSetting<T>(string key, bool forceread = false)
        {
            bool cached = _settings.TryGetValue(key, out object value);
            if (!cached || forceread || _forceRead)
            {
                QueueRead(key);
            }
            if (!cached || value == null)
            {
                return default;
            }
            if (value is T typed)
            {
                return typed;
            }
            try
            {
                return (T)Convert.ChangeType(value, typeof(T));
            }
            catch (Exception)
            {
                Logger.Warn("Setting " + key + " holds a " + value.GetType().Name + ", not a " + typeof(T).Name);
                return default;
            }
        }

        /// <summary>
        /// Writes the value into the cache and sends it to the extender.
        /// </summary>
        protected void StoreSetting<T>(string key, T value)
        {
            _settings[key] = value;
            _extender?.SetSetting(key, value);
        }

        /// <summary>
        /// Inserts an underscore before each inner capital or digit, then lowercases, so
        /// "Link0CanSend" becomes "link_0_can_send". Without an argument the calling member's name is
        /// used.
        /// </summary>
        protected string PropNameToSettingKey([CallerMemberName] string name = null)
        {
            return Regex.Replace(name, @"(\B[A-Z0-9])", "_$1").ToLower();
        }

        /// <summary>
        /// Stores a value reported by the extender (a setting reply or the settings status).
        /// </summary>
        public void Update(string key, object value)
        {
            bool changed = !_settings.TryGetValue(key, out object old) || !Equals(old, value);
            _settings[key] = value;
            if (changed)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(key));
            }
        }

        /// <summary>
        /// 0 DHCP, 1 static, 2 DHCP with static fallback.
        /// </summary>
        public uint IpConfig
        {
            get => ReadSetting<uint>(PropNameToSettingKey());
            set => StoreSetting(PropNameToSettingKey(), value);
        }

        /// <summary>
        /// The static addresses, with the address bytes in the order IpAddressArithmetics.ToUInt32
        /// gives.
        /// </summary>
        public uint StaticIp0
        {
            get => ReadSetting<uint>(PropNameToSettingKey());
            set => StoreSetting(PropNameToSettingKey(), value);
        }

        public uint StaticIp1
        {
            get => ReadSetting<uint>(PropNameToSettingKey());
            set => StoreSetting(PropNameToSettingKey(), value);
        }

        /// <summary>
        /// Queues every setting this class reads for a fresh request from the extender: each
        /// readable property is read once while reads are forced, so the keys are the ones the
        /// properties use. A family whose extender class holds its setting properties (FlexLine)
        /// passes the extender, whose own properties are read the same way.
        /// </summary>
        public void UpdateFromExtender(BaseKvmExtender holder = null)
        {
            _forceRead = true;
            try
            {
                ReadProperties(this, BindingFlags.Public | BindingFlags.Instance);
                if (holder != null)
                {
                    ReadProperties(holder, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                }
            }
            finally
            {
                _forceRead = false;
            }
        }

        private static void ReadProperties(object source, BindingFlags flags)
        {
            foreach (PropertyInfo prop in source.GetType().GetProperties(flags).Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
            {
                try
                {
                    prop.GetValue(source);
                }
                catch (Exception e)
                {
                    Logger.Debug("Reading " + prop.Name + " failed: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Tells the extender to keep its current settings over a restart.
        /// </summary>
        public void SaveSettings()
        {
            StoreSetting<uint>(RTS_KEY_SAVE, (uint)UvxSaveType.ALL_SETTINGS);
        }

        private void QueueRead(string key)
        {
            if (!_settingsToRead.Contains(key))
            {
                _settingsToRead.Add(key);
            }
        }
    }
}
