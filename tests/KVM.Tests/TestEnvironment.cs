using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using KVM.Protocol;
using Xunit;

// The program keeps static state (settings, the extender manager, the UDP transport), so the tests
// run one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KVM.Tests
{
    /// <summary>
    /// Points the user's folders at a fresh temporary folder before any test runs, so the settings
    /// folder and the database of the program under test are the tests' own.
    /// </summary>
    internal static class TestEnvironment
    {
        public static string Home { get; private set; }

        [ModuleInitializer]
        internal static void Init()
        {
            Home = Path.Combine(Path.GetTempPath(), "kvm-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Home);
            Environment.SetEnvironmentVariable("HOME", Home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Home, ".local", "share"));
            // On Linux socket callbacks (the preview listener's) run on the worker pool, where the test
            // host and the program's endless loops hold threads; Windows has completion-port threads.
            ThreadPool.SetMinThreads(16, 16);
        }

        /// <summary>
        /// Lets a test replace the settings (or the user folder) and puts the running settings back
        /// when it is disposed.
        /// </summary>
        public static IDisposable KeepSettings()
        {
            return new SettingsKeeper();
        }

        private sealed class SettingsKeeper : IDisposable
        {
            private readonly string _dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            private readonly string _file = Path.Combine(Home, "running-settings.xml");
            private readonly uint _pcAddress = GlobalSettings.Current.PCIPAdress;

            public SettingsKeeper()
            {
                GlobalSettings.Save(_file);
            }

            public void Dispose()
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);
                GlobalSettings.Load(_file);
                GlobalSettings.Current.PCIPAdress = _pcAddress;
            }
        }
    }
}
