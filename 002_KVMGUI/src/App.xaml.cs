using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using log4net;
using log4net.Config;
using Microsoft.Shell;

namespace KVM.GUI
{
	/// <summary>
	/// The program's start: one instance per user, then the parts below the GUI in the order they
	/// depend on each other.
	/// </summary>
	public partial class App : Application, ISingleInstanceApp
	{
		private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private const string C_UNIQUE_NAME = "KVM.GUI.SwitchingManager";

		[STAThread]
		public static void Main()
		{
			if (SingleInstance<App>.InitializeAsFirstInstance(C_UNIQUE_NAME))
			{
				var application = new App();
				application.InitializeComponent();
				application.Run();

				SingleInstance<App>.Cleanup();
			}
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);

			XmlConfigurator.Configure(LogManager.GetRepository(Assembly.GetEntryAssembly()),
				new FileInfo(Path.Combine(AppContext.BaseDirectory, "log4net.config")));
			_logger.Info("Starting");
		}

		/// <summary>
		/// A second start brings this instance's window to the front.
		/// </summary>
		public bool SignalExternalCommandLineArgs(IList<string> args)
		{
			_logger.Info("Second start with arguments: " + string.Join(" ", args));
			MainWindow?.Activate();
			return true;
		}
	}
}
