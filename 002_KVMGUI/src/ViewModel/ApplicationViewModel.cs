/*
 * Serves as the shell view model: it decides which page view model is shown and which sidebar
 * groups the logged-in user sees. A page can change in two ways. A KvmViewModelBase message from
 * the default messenger goes through ChangeViewModel, and setting CurrentSidebarPage calls
 * NavigationService.Navigate. Login checks the password hash and stores the user in
 * PermissionService.CurrentGUIUser, then raises change notifications so bindings re-read the
 * permission-filtered SidebarGroups and SidebarPages. Logout clears that user and returns to the
 * login page, while EDID inform requests from the extender service are shown in a dialog on the UI
 * thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using KVM.GUI.Enumerations;
using KVM.GUI.ViewModel.ListView;
using KVM.GUI.Localization;
using KVM.GUI.Utils;
using KVM.GUI.Permission;
using KVM.Protocol;
using KVM.Protocol.PermissionSystem;
using log4net;
using CommonServiceLocator;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;

namespace KVM.GUI.ViewModel
{
    class ApplicationViewModel : ViewModelBase
    {
        /// <summary>
        /// The logger is named after the declaring type, found through reflection so the line can
        /// be copied between classes unchanged.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public string ApplicationTitle
        {
            // The value is read from the app settings on every get, so it is null when the key is
            // absent.
            get => System.Configuration.ConfigurationManager.AppSettings["ApplicationTitle"];
        }

        public ApplicationViewModel()
        {
            // Any KvmViewModelBase sent on the default messenger replaces the current page, and
            // the sidebar selection follows it.
            Messenger.Default.Register<KvmViewModelBase>(this, ChangeViewModel);
            _logger.Info($"GlobalSettings: NetworkInterfaceName = {GlobalSettings.Current.NetworkInterfaceName}");
            // The login page is shown first, and the sidebar stays hidden until Login succeeds.
            CurrentPageViewModel = ServiceLocator.Current.GetInstance<LoginViewModel>();
            SimpleIoc.Default.GetInstance<IExtenderService>().OnInformRequest += OnInformRequest;
            // If a file named nologin exists under the settings path, the app tries an automatic
            // login. It still goes through the full user lookup and hash check, so the app stays
            // on the login page if that check fails.
            if (File.Exists(Path.Combine(GlobalSettings.GetSettingsFilePath("nologin"))))
            {
                Login("admin", "admin");
            }
        }
        private void OnInformRequest(object sender, KVM.Protocol.ControlProtocolCommands.InformRequest.InformRequestBaseCommand e)
        {
            KVM.Protocol.Classes.Extender.BaseKvmExtender ext = sender as KVM.Protocol.Classes.Extender.BaseKvmExtender;
            // Only EDID inform requests are handled; other request types are ignored.
            if (e is KVM.Protocol.ControlProtocolCommands.InformRequest.InformRequestEDIDCommand)
            {
                // The event may be raised off the UI thread. Invoke runs the dialog creation on
                // the dispatcher thread and blocks the caller until that delegate returns.
                Application.Current.Dispatcher.Invoke(
                    () =>
                    {
                        Utils.NavigationService.OpenDialogWindow(new ViewModel.ShowEDIDViewModel(ext.Name, (e as KVM.Protocol.ControlProtocolCommands.InformRequest.InformRequestEDIDCommand).EDID));
                    }
                );
            }
        }


        /// <summary>
        /// The page is set first. The sidebar highlight is then moved only if the view model
        /// belongs to a visible sidebar page that is not already selected.
        /// </summary>
        private void ChangeViewModel(KvmViewModelBase viewModel)
        {
            CurrentPageViewModel = viewModel;
            if (CurrentSidebarPage?.Vm != viewModel && SidebarPages.Any(p => p.Vm == viewModel))
            {
                CurrentSidebarPage = SidebarPages.First(p => p.Vm == viewModel);
            }
        }

        /// <summary>
        /// ConnectionText is a constant, so raising its change only makes bindings read it again.
        /// </summary>
        internal void UpdateConnectionText()
        {
            RaisePropertyChanged("ConnectionText");
        }

        private KvmViewModelBase _currentPageViewModel;
        public KvmViewModelBase CurrentPageViewModel
        {
            get => _currentPageViewModel;
            set
            {
                // Assigning the same instance does nothing. When the grid becomes the current
                // page, its layout is recomputed from the current extender counts before the view
                // is notified.
                if (_currentPageViewModel != value)
                {
                    _currentPageViewModel = value;
                    if (_currentPageViewModel is ExtendersGridViewModel)
                    {
                        ((ExtendersGridViewModel)_currentPageViewModel).UpdateLayout();
                    }
                    RaisePropertyChanged(nameof(CurrentPageViewModel));
                }
            }
        }

        public string ConnectionText
        {
            get => "Connected";
        }

        public string CurrentUser => PermissionService.CurrentGUIUser?.Name;

        /// <summary>
        /// Login returns false, leaving all state unchanged, for a null username, an unknown user
        /// or a hash mismatch. On success it shows navigation, refreshes the sidebar and user
        /// bindings, and opens the default layout page.
        /// </summary>
        public bool Login(string username, string password)
        {
            if (username != null)
            {
                var tempuser = KVM.Protocol.PermissionSystem.User.GetByName(username);
                if (tempuser != null && PasswordEnDeCoder.CheckString(password, tempuser.HashPW))
                {
                    PermissionService.CurrentGUIUser = tempuser;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
            NavigationVisible = true;
            RaisePropertyChanged("SidebarGroups");
            RaisePropertyChanged("SidebarPages");
            ServiceLocator.Current.GetInstance<GeneralSettingsViewModel>();
            RaisePropertyChanged("CurrentUser");
            // The default layout maps to a page. List selects ExtenderListViewModel, Tree selects
            // TreeViewRootNodeViewModel, and any other value selects the grid. The Layout group is
            // visible to every logged-in user, so First finds the page for admins and non-admins
            // alike.
            ExtendersViewLayoutType layout = GlobalSettings.Current.DefaultExtendersViewLayoutType;
            CurrentSidebarPage = SidebarPages.First(p => layout == ExtendersViewLayoutType.List ? p.Vm is ExtenderListViewModel
                : layout == ExtendersViewLayoutType.Tree ? p.Vm is TreeView.TreeViewRootNodeViewModel : p.Vm is ExtendersGridViewModel);
            return true;
        }

        /// <summary>
        /// Each get builds a new command. The user is cleared before AuthorityChanged so that the
        /// re-read SidebarGroups and SidebarPages come back empty.
        /// </summary>
        public AlneVanCommand LogoutCommand
        {
            get
            {
                return new AlneVanCommand("login", () => {
                    PermissionService.CurrentGUIUser = null;
                    CurrentPageViewModel = ServiceLocator.Current.GetInstance<LoginViewModel>();
                    AuthorityChanged();
                    NavigationVisible = false;
                });
            }
        }

        /// <summary>
        /// These notifications make bindings re-evaluate the properties that depend on
        /// PermissionService.CurrentGUIUser.
        /// </summary>
        internal void AuthorityChanged()
        {
            RaisePropertyChanged("OpenSettings");
            RaisePropertyChanged("CurrentUser");
            RaisePropertyChanged("SidebarGroups");
            RaisePropertyChanged("SidebarPages");
        }

        private bool _navigationvisible;
        public bool NavigationVisible {
            get => _navigationvisible;
            set => Set(ref _navigationvisible, value);
        }

        /// <summary>
        /// The sidebar starts expanded.
        /// </summary>
        private bool _sidebarexpanded = true;
        public bool SidebarExpanded
        {
            get => _sidebarexpanded;
            set => Set(ref _sidebarexpanded, value);
        }

        private SidebarPage _currentsidebarpage;
        public SidebarPage CurrentSidebarPage
        {
            get => _currentsidebarpage;
            set
            {
                // A page without a view model is ignored, and the selection and current page stay
                // unchanged. Otherwise the selection is stored first and then navigated to.
                if (value.Vm != null)
                {
                    Set(ref _currentsidebarpage, value);
                    Utils.NavigationService.Navigate(null, _currentsidebarpage.Vm);
                }
            }
        }

        /// <summary>
        /// Base for sidebar groups and pages. The display name is fixed when the item is
        /// constructed.
        /// </summary>
        public class SidebarItem : KvmViewModelBase
        {
            public SidebarItem(string name)
            {
                _name = name;
            }

            private string _name;
            public string Name => _name;

            public override string VmName
            {
                get
                {
                    return "SidebarItem";
                }
            }
        }

        /// <summary>
        /// A group starts collapsed and sets itself as the Group of each page it is given.
        /// </summary>
        public class SidebarGroup : SidebarItem
        {
            public SidebarGroup(string name, List<SidebarPage> pages) : base(name)
            {
                IsExpanded = false;
                Pages = pages;
                foreach (var page in Pages)
                {
                    page.Group = this;
                }
            }

            public List<SidebarPage> Pages { get; }

            private bool _isexpanded;
            public bool IsExpanded
            {
                get => _isexpanded;
                set => Set(ref _isexpanded, value);
            }
        }

        /// <summary>
        /// Two pages match when their names are equal and they belong to the same group.
        /// </summary>
        public class SidebarPage : SidebarItem, IEquatable<SidebarPage>
        {
            /// <summary>
            /// The page name is the view model's VmName, so a null view model gives a null name.
            /// </summary>
            public SidebarPage(KvmViewModelBase vm, SidebarGroup group = null) : base(vm?.VmName)
            {
                Vm = vm;
                Group = group;
            }

            public KvmViewModelBase Vm { get; }
            public SidebarGroup Group { get; set; }

            public bool Equals(SidebarPage other)
            {
                return other != null && Name == other.Name && Group == other.Group;
            }

            public override bool Equals(object other)
            {
                return Equals(other as SidebarPage);
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        /// <summary>
        /// This is a field initializer, so it runs before the constructor body. Every page view
        /// model is resolved from the service locator when the shell is created.
        /// </summary>
        private List<SidebarGroup> _sidebargroups = new List<SidebarGroup>
        {
            new SidebarGroup(Strings.SidebarEndpoints, new List<SidebarPage> {
                new SidebarPage(ServiceLocator.Current.GetInstance<ExtenderSettingsViewModel>()),
                new SidebarPage(ServiceLocator.Current.GetInstance<ExtenderGroupsViewModel>())
            }),
            new SidebarGroup(Strings.SidebarUsers, new List<SidebarPage> {
                new SidebarPage(ServiceLocator.Current.GetInstance<UserSettingsViewModel>()),
                new SidebarPage(ServiceLocator.Current.GetInstance<Users.UserRolesViewModel>()),
                new SidebarPage(ServiceLocator.Current.GetInstance<UserExtenderBindingViewModel>()),
            }),
            new SidebarGroup(Strings.SidebarFeatures, new List<SidebarPage> {
                new SidebarPage(ServiceLocator.Current.GetInstance<MouseGlideSwitchViewModel>()),
                new SidebarPage(ServiceLocator.Current.GetInstance<FourKMultiviewCommanderViewModel>()),
                new SidebarPage(ServiceLocator.Current.GetInstance<MultiheadGroupsViewModel>()),
            }),
            new SidebarGroup(Strings.SidebarLayout, new List<SidebarPage> {
                new SidebarPage(ServiceLocator.Current.GetInstance<ExtenderListViewModel>()),
                new SidebarPage(ServiceLocator.Current.GetInstance<ExtendersGridViewModel>()),
                new SidebarPage(ServiceLocator.Current.GetInstance<TreeView.TreeViewRootNodeViewModel>()),
            }),
            new SidebarGroup(Strings.SidebarSystem, new List<SidebarPage> {
                new SidebarPage(ServiceLocator.Current.GetInstance<GeneralSettingsViewModel>()),
                new SidebarPage(ServiceLocator.Current.GetInstance<UpdateManagmentViewModel>()),
                new SidebarPage(ServiceLocator.Current.GetInstance<ScenarioSettingsViewModel>()),
                new SidebarPage(ServiceLocator.Current.GetInstance<SessionViewModel>()),
            }) };
        /// <summary>
        /// Admins get the full group list. Other users get only the Layout group, and an empty list
        /// is returned while nobody is logged in.
        /// </summary>
        public List<SidebarGroup> SidebarGroups =>
            PermissionService.CurrentGUIUser != null ?
                (PermissionService.CurrentGUIUser.IsAdmin ? _sidebargroups : _sidebargroups.Where(sg => sg.Name == Localization.Strings.SidebarLayout).ToList()) :
                new List<SidebarGroup>();
        /// <summary>
        /// Flattens pages in group order. An admin gets 2+3+3+3+4 = 15 pages and a non-admin gets
        /// the 3 Layout pages.
        /// </summary>
        public List<SidebarPage> SidebarPages => SidebarGroups?.Select(x => x.Pages).Aggregate(new List<SidebarPage>(), (acc, list) => acc.Concat(list).ToList()); // flatMap idea

        /// <summary>
        /// Only groups visible to the current user are expanded; hidden groups keep their state.
        /// </summary>
        public AlneVanCommand ExpandAllCommand { 
            get
            {
                return new AlneVanCommand("sidebar", () => {
                    foreach(var group in SidebarGroups)
                    {
                        group.IsExpanded = true;
                    }
                });
            }
        }

        /// <summary>
        /// Like ExpandAllCommand, this touches only the groups the current user can see.
        /// </summary>
        public AlneVanCommand CollapseAllCommand
        {
            get
            {
                return new AlneVanCommand("sidebar", () => {
                    foreach (var group in SidebarGroups)
                    {
                        group.IsExpanded = false;
                    }
                });
            }
        }
    }
}
