using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using Database;
using KVM.GUI.Localization;
using KVM.GUI.Utils;
using KVM.GUI.View;
using KVM.GUI.ViewModel;
using KVM.Protocol;
using KVM.Protocol.Classes;
using KVM.Protocol.PermissionSystem;
using log4net;
using log4net.Config;
using Microsoft.Extensions.Hosting;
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

		private KvmExtenderManager _extenderManager;
		private IHost _host;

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

			GlobalSettings.Load();
			ViewModelLocator.SetApplicationLanguage(GlobalSettings.Current.DefaultLanguageCode);
			KvmTheme.Load();

			using (var db = new SwitchingManagerContext())
			{
				db.Database.EnsureCreated();
			}
			using (var logDb = new LoggerContext())
			{
				logDb.Database.EnsureCreated();
			}
			// The licence first: it holds the number of admins, the default admin among them.
			Licensing.InitLicensing(GlobalSettings.Current.RedundancyLicense, GlobalSettings.Current.NotifyLicense,
				GlobalSettings.Current.HealthStateLicense, GlobalSettings.Current.AllowedEndpointsLicense,
				GlobalSettings.Current.APITokenLicense, GlobalSettings.Current.AllowedAdminsLicense,
				GlobalSettings.Current.SwitchingManagerLicense);
			User.InitDefaultUsersAndGroups();

			_extenderManager = new KvmExtenderManager();
			KvmProtocol.Init(_extenderManager);
			// Before any extender comes in, so the GUI's extender manager mirrors each of them.
			ViewModelLocator.RegisterServices(_extenderManager);
			KvmProtocol.SetLocalizationProvider(new KvmLocalizationProvider());
			KvmProtocol.InitUDPWraper();
			KvmProtocol.InitPreviewManager();
			_extenderManager.LoadExtendersFromFile();
			UserRole.LoadUserRoles(GlobalSettings.BaseFolderPath, "userroles.xml");
			User.LoadUsersAndGroups();
			ExtenderGroup.LoadExtenderGroups(GlobalSettings.BaseFolderPath, "extender_groups.xml");
			MultiheadGroup.LoadAllFromDatabase();
			KvmProtocol.MgsConfigManager.LoadAllFromDatabase();

			_host = HostedServices.Start();

			ViewModelLocator.RegisterViewModels();
			MainWindow = new MainWindow { DataContext = new ApplicationViewModel() };
			MainWindow.Show();
		}

		/// <summary>
		/// Saves what the program keeps between runs.
		/// </summary>
		protected override void OnExit(ExitEventArgs e)
		{
			_extenderManager?.SaveExtendersToFile();
			ExtenderGroup.SaveExtenderGroups(GlobalSettings.BaseFolderPath, "extender_groups.xml");
			GlobalSettings.Save();
			KvmTheme.Save();
			_host?.StopAsync().Wait();
			_host?.Dispose();
			base.OnExit(e);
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
