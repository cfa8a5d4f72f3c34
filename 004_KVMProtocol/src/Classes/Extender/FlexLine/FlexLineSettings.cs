using System.Threading;
using System.Threading.Tasks;

namespace KVM.Protocol.Classes.Extender.FlexLine
{
    /// <summary>
    /// Settings cache of a FlexLine extender. Queued keys are requested one at a time; the next
    /// goes out when the reply has arrived or after the timeout.
    /// </summary>
    internal class FlexLineSettings : BaseSettings
    {
        /// <summary>
        /// Milliseconds the reader waits for the reply to one request.
        /// </summary>
        private const int c_SettingsResponseTimeout = 120;

        /// <summary>
        /// Set when a setting reply has arrived.
        /// </summary>
        public readonly AutoResetEvent SettingsResponseEvent = new AutoResetEvent(false);

        public FlexLineSettings(BaseFlexKvmExtender extender) : base(extender)
        {
            Task.Factory.StartNew(SettingsReader, extender.Removed.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        public T Get<T>(string key)
        {
            return ReadSetting<T>(key);
        }

        public void Set<T>(string key, T value)
        {
            StoreSetting(key, value);
        }

        private void SettingsReader()
        {
            while (!_extender.Removed.IsCancellationRequested)
            {
                string settingName = _settingsToRead.Take(_extender.Removed.Token);
                SettingsResponseEvent.Reset();
                _extender.RequestSetting(settingName);
                SettingsResponseEvent.WaitOne(c_SettingsResponseTimeout);
            }
        }
    }
}
