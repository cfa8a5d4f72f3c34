using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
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
    }
}
