using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;

namespace Microsoft.Shell {
    /// <summary>
    /// Keeps the application to one instance per user: the first start holds a named mutex and
    /// listens on a named pipe; a second start hands its command line arguments over the pipe to
    /// the first instance's SignalExternalCommandLineArgs and ends.
    /// </summary>
    public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp {
        private static Mutex _singleInstanceMutex;
        private static string _channelName;

        /// <summary>
        /// True for the first instance. A later instance sends its arguments to the first and gets false.
        /// </summary>
        public static bool InitializeAsFirstInstance(string uniqueName) {
            string name = uniqueName + Environment.UserName;
            _channelName = name + "_pipe";

            bool firstInstance;
            _singleInstanceMutex = new Mutex(true, name, out firstInstance);
            if (firstInstance) {
                new Thread(ListenForArguments) { IsBackground = true, Name = "SingleInstance" }.Start();
            } else {
                SignalFirstInstance(Environment.GetCommandLineArgs());
            }
            return firstInstance;
        }

        public static void Cleanup() {
            if (_singleInstanceMutex != null) {
                _singleInstanceMutex.Close();
                _singleInstanceMutex = null;
            }
        }

        private static void SignalFirstInstance(IList<string> args) {
            using (var client = new NamedPipeClientStream(".", _channelName, PipeDirection.Out)) {
                client.Connect(3000);
                using (var writer = new StreamWriter(client)) {
                    foreach (string arg in args)
                        writer.WriteLine(arg);
                }
            }
        }

        private static void ListenForArguments() {
            while (true) {
                using (var server = new NamedPipeServerStream(_channelName, PipeDirection.In)) {
                    server.WaitForConnection();
                    var args = new List<string>();
                    using (var reader = new StreamReader(server)) {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                            args.Add(line);
                    }
                    var app = Application.Current;
                    app?.Dispatcher.BeginInvoke((Action)(() => ((TApplication)app).SignalExternalCommandLineArgs(args)));
                }
            }
        }
    }
}
