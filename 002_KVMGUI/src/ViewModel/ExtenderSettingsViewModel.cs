/*
 * Backs the extender settings page by exposing the extender view models held by the UI extender
 * manager. It tracks one selection that may come from either the local or the remote list, and
 * offers bulk commands that disconnect, blink or reset counters across extenders. The two list
 * selections are kept mutually exclusive, and both feed the single SelectedExtender that decides
 * whether the information command can run. Every list and command property is recomputed on each
 * read, so raising a property change is how the view is made to fetch a fresh value.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using KVM.GUI.Localization;
using KVM.GUI.Utils;
using KVM.Protocol;

namespace KVM.GUI.ViewModel
{
    internal class ExtenderSettingsViewModel : KvmViewModelBase
    {
        private ExtenderViewModelBase _selectedlocalextender;
        private ExtenderViewModelBase _selectedremoteextender;
        private ExtenderViewModelBase _selectedExtender;

        public override string VmName => Strings.SidebarExtenderSettings;

        public ExtenderSettingsViewModel()
        {

        }

        public ObservableCollection<ExtenderViewModelBase> Extenders => GetUIExtenderManager().AllExtenderViewModels;

        /// <summary>
        /// Lazily filtered, so each enumeration reads the current Active flags and
        /// DisconnectAllCommand skips extenders that are inactive when it runs.
        /// </summary>
        public IEnumerable<ExtenderViewModelBase> OnlyActiveExtenders => GetUIExtenderManager().AllExtenderViewModels.Where(ext => ext.BaseKvmExtender.Active);

        /// <summary>
        /// The hide-inactive setting is read on every access, so a change to it shows only after
        /// this property is raised again.
        /// </summary>
        public ObservableCollection<LocalExtenderViewModel> LocalExtenders => GetUIExtenderManager().GetLocalExtenderModels(GlobalSettings.Current.HideInactiveExtenders);

        public ObservableCollection<RemoteExtenderViewModel> RemoteExtenders => GetUIExtenderManager().GetRemoteExtenderModels(GlobalSettings.Current.HideInactiveExtenders);

        public ExtenderViewModelBase SelectedLocalExtender
        {
            get { return _selectedlocalextender; }
            set
            {
                // Clearing the other list first matters because that setter sets SelectedExtender
                // to null, and only the assignment below then leaves SelectedExtender holding the
                // new value. A null value skips this step, which stops the two setters from
                // calling each other without end.
                if(value != null)
                    SelectedRemoteExtender = null;
                if (value != _selectedlocalextender)
                {
                    _selectedlocalextender = value;
                    SelectedExtender = value;
                    RaisePropertyChanged(() => SelectedLocalExtender);
                }
            }
        }
        public ExtenderViewModelBase SelectedRemoteExtender
        {
            get { return _selectedremoteextender; }
            set
            {
                if (value != null)
                    SelectedLocalExtender = null;
                if (value != _selectedremoteextender)
                {
                    _selectedremoteextender = value;
                    SelectedExtender = value;
                    RaisePropertyChanged(() => SelectedRemoteExtender);
                }
            }
        }

        public ExtenderViewModelBase SelectedExtender
        {
            get { return _selectedExtender; }
            private set
            {
                Set(ref _selectedExtender, value);
                // ViewInformationCommand is rebuilt on each read, so raising it makes the view
                // fetch a new command whose can-execute check sees the new selection.
                RaisePropertyChanged(() => ViewInformationCommand);
            }
        }

        public ICommand DisconnectAllCommand => new AlneVanCommand("update", () =>
        {
            foreach (ExtenderViewModelBase ext in OnlyActiveExtenders)
            {
                ext.BaseKvmExtender.Disconnect(true, false);
            }
        });

        /// <summary>
        /// Unlike disconnect, blinking goes to every extender in the manager, active or not.
        /// </summary>
        public ICommand StartBlinkAllCommand => new AlneVanCommand("update", () =>
        {
            foreach (ExtenderViewModelBase ext in Extenders)
            {
                ext.BaseKvmExtender.SendNotifyLedCommand(true);
            }
        });

        public ICommand StopBlinkAllCommand => new AlneVanCommand("update", () =>
        {
            foreach (ExtenderViewModelBase ext in Extenders)
            {
                ext.BaseKvmExtender.SendNotifyLedCommand(false);
            }
        });
        
        public ICommand ViewInformationCommand => new AlneVanCommand("info", () =>
        {
            if (SelectedExtender == null)
            {
                return;
            }

            KvmViewModelBase vm = new ExtenderSettingsInfoViewModel(SelectedExtender.BaseKvmExtender);
            NavigationService.OpenWindow(Application.Current.MainWindow, vm, false, true);
        }, () => SelectedExtender != null);

        public ICommand ResetPacketCount => new AlneVanCommand("info", () =>
        {
            foreach (ExtenderViewModelBase ext in Extenders)
            {
                ext.ResetPacketCounter();
            }
        });

        /// <summary>
        /// Hides parts of the view when the global release mode flag is set.
        /// </summary>
        public Visibility CollapsedIfRelease
        {
            get
            {
                if(GlobalSettings.Current.ReleaseMode)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }
    }
}
