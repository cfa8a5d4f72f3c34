/*
 * Base view models that read local and remote extender lists from an extender manager found
 * through the service locator. The constructor hooks the manager's collection and layout events
 * and runs the abstract UpdateLayout once, and these events later re-run layout and raise
 * notifications for Locals and Remotes.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using GalaSoft.MvvmLight;
using KVM.GUI.Interfaces;
using KVM.Protocol;
using KVM.Utilities;
using CommonServiceLocator;

namespace KVM.GUI.ViewModel
{
    internal abstract class KvmViewModelBase : ViewModelBase
    {
        public abstract string VmName { get; }

        public IUIExtenderManager GetUIExtenderManager()
        {
            return ServiceLocator.Current.GetInstance<IUIExtenderManager>();
        }
    }

    internal abstract class ExtendersViewModelBase : KvmViewModelBase
    {
        protected readonly IUIExtenderManager UIExtenderManager;

        public abstract void UpdateLayout();

        protected ExtendersViewModelBase()
        {
            UIExtenderManager = GetUIExtenderManager();

            // Any change to the manager's extender list re-runs layout and tells bindings that
            // both lists may differ.
            UIExtenderManager.AllExtenderViewModels.CollectionChanged += ((object sender, NotifyCollectionChangedEventArgs args) =>
            {
                UpdateLayout();
                RaisePropertyChanged("Locals");
                RaisePropertyChanged("Remotes");
            });
            UIExtenderManager.OnUpdateLayoutRequested += Manager_UpdateLayoutRequested;

            // This runs before any derived constructor body, so overrides see derived fields at
            // their defaults.
            UpdateLayout();
        }

        public virtual void Manager_UpdateLayoutRequested(object sender, UpdateUILayoutEventArgs e)
        {
            UpdateLayout();
            // Layout always re-runs, but only the sides flagged in the event args are
            // re-announced.
            if (e.UpdateLocals) RaisePropertyChanged("Locals");
            if (e.UpdateRemotes) RaisePropertyChanged("Remotes");
        }

        /// <summary>
        /// Both filters accept every extender by default, and overrides narrow what the manager
        /// returns.
        /// </summary>
        protected virtual bool theLocalFilter(ExtenderViewModelBase ext)
        {
            return true;
        }

        protected virtual bool theRemoteFilter(ExtenderViewModelBase ext)
        {
            return true;
        }

        public virtual ObservableCollection<LocalExtenderViewModel> Locals
        {
            get
            {
                // The list is fetched again on each read with the global hide-inactive setting, so
                // bindings refresh only when a property-changed call prompts them.
                return UIExtenderManager.GetLocalExtenderModels(GlobalSettings.Current.HideInactiveExtenders, true, theLocalFilter);
            }
        }

        public virtual ObservableCollection<RemoteExtenderViewModel> Remotes
        {
            get
            {
                return UIExtenderManager.GetRemoteExtenderModels(GlobalSettings.Current.HideInactiveExtenders, true, theRemoteFilter);
            }
        }
    }
}
