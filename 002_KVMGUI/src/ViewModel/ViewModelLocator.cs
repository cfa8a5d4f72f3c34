using System.Globalization;
using System.Threading;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using KVM.GUI.Classes;
using KVM.GUI.Interfaces;
using KVM.GUI.Localization;
using KVM.GUI.Permission;
using KVM.GUI.ViewModel.ListView;
using KVM.GUI.ViewModel.TreeView;
using KVM.GUI.ViewModel.Users;
using KVM.Protocol;
using KVM.Protocol.PermissionSystem;

namespace KVM.GUI.ViewModel
{
    /// <summary>
    /// Finds the view models for the views.
    /// </summary>
    internal class ViewModelLocator
    {
        /// <summary>
        /// Shows the texts in the language of the tag (e.g. "en-GB") from now on and keeps it as
        /// the default language of the settings.
        /// </summary>
        public static void SetApplicationLanguage(string ietfLanguageTag)
        {
            CultureInfo culture = CultureInfo.GetCultureInfoByIetfLanguageTag(ietfLanguageTag);
            Strings.Culture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            GlobalSettings.Current.DefaultLanguageCode = ietfLanguageTag;
        }

        /// <summary>
        /// Points the service locator at SimpleIoc and registers the one extender service with
        /// what is built on it. The UI extender manager is built at once, so it mirrors every
        /// extender the service takes in from now on (the view models resolve it in their
        /// constructors).
        /// </summary>
        public static void RegisterServices(IExtenderService extenderService)
        {
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            SimpleIoc.Default.Register<IExtenderService>(() => extenderService);
            SimpleIoc.Default.Register<IUIExtenderManager>(() => new UIExtenderManager(extenderService), true);
            SimpleIoc.Default.Register(() => new ConnectionManager(extenderService));
            SimpleIoc.Default.Register(() => new ExtenderNetworkSettingsManager(extenderService));
        }

        /// <summary>
        /// Registers the permission rules and the view models. The rules name the groups admins
        /// and users, so this runs only after the groups are loaded (before, a rule without group
        /// would let everybody in).
        /// </summary>
        public static void RegisterViewModels()
        {
            SimpleIoc.Default.Register<PermissionRepository>();
            SimpleIoc.Default.Register<IPermissionCheck, PermissionChecker>();

            SimpleIoc.Default.Register<LoginViewModel>();
            SimpleIoc.Default.Register<ExtenderSettingsViewModel>();
            SimpleIoc.Default.Register<ExtenderGroupsViewModel>();
            SimpleIoc.Default.Register<UserSettingsViewModel>();
            SimpleIoc.Default.Register<UserRolesViewModel>();
            SimpleIoc.Default.Register<UserExtenderBindingViewModel>();
            SimpleIoc.Default.Register<MouseGlideSwitchViewModel>();
            SimpleIoc.Default.Register<FourKMultiviewCommanderViewModel>();
            SimpleIoc.Default.Register<MultiheadGroupsViewModel>();
            SimpleIoc.Default.Register<ExtenderListViewModel>();
            SimpleIoc.Default.Register<ExtendersGridViewModel>();
            SimpleIoc.Default.Register<GeneralSettingsViewModel>();
            SimpleIoc.Default.Register<UpdateManagmentViewModel>();
            SimpleIoc.Default.Register<ScenarioSettingsViewModel>();
            SimpleIoc.Default.Register<SessionViewModel>();
            SimpleIoc.Default.Register<TreeViewRootNodeViewModel>();
        }
    }
}
