using GalaSoft.MvvmLight.CommandWpf;
using KVM.GUI.Localization;
using KVM.GUI.Utils;
using KVM.Protocol;
using KVM.Protocol.Classes.Features;
using System.Collections.ObjectModel;

namespace KVM.GUI.ViewModel
{
    /// <summary>
    /// Sidebar page listing glide-and-switch setups; each command opens an edit dialog or asks for
    /// confirmation and then writes all setups to mouseglideswitch.xml.
    /// </summary>
    internal class MouseGlideSwitchViewModel : KvmViewModelBase
    {
        private MGSConfiguration _selectedmgsconfiguration;

        public override string VmName
        {
            get { return Strings.SidebarMouseglideSwitch; }
        }

        public MouseGlideSwitchViewModel()
        {
            SelectedMGSConfiguration = null;
        }

        /// <summary>
        /// A fresh copy of the global list, so raising MGSConfigurations is needed after any add,
        /// update or delete.
        /// </summary>
        public ObservableCollection<MGSConfiguration> MGSConfigurations
        {
            get
            {
                return new ObservableCollection<MGSConfiguration>(MGSConfiguration.AllMGSConfigurations);
            }
        }

        public MGSConfiguration SelectedMGSConfiguration
        {
            get
            {
                return _selectedmgsconfiguration;
            }
            set
            {
                // Edit and Delete are re-raised so their can-execute, which needs a selection, is
                // checked again.
                Set(ref _selectedmgsconfiguration, value, false, "SelectedMGSConfiguration");
                RaisePropertyChanged("EditMGSCommand");
                RaisePropertyChanged("DeleteMGSCommand");
            }
        }

        public AlneVanCommand CreateMGSCommand
        {
            get
            {
                return new AlneVanCommand("MGS",
                    () =>
                    {
                        MouseGlideSwitchEditViewModel mvm = new MouseGlideSwitchEditViewModel();
                        // The dialog is 1600 by 800; the setup is added only when it returns true.
                        if (NavigationService.OpenDialogWindow(mvm, false, true, 1600, 800))
                        {
                            MGSConfiguration.AddMGSConfiguration(mvm.GetMGSConfigurationFromViewModel());
                            RaisePropertyChanged("MGSConfigurations");
                        }
                        // The file is saved even when the dialog was cancelled.
                        MGSConfiguration.SaveAllMGSConfigurations(GlobalSettings.BaseFolderPath, "mouseglideswitch.xml");
                    }
                );
            }
        }

        public AlneVanCommand EditMGSCommand
        {
            get
            {
                return new AlneVanCommand("MGS",
                    () =>
                    {
                        MouseGlideSwitchEditViewModel mvm = new MouseGlideSwitchEditViewModel(_selectedmgsconfiguration);
                        if (NavigationService.OpenDialogWindow(mvm, false, true, 1600, 800))
                        {
                            MGSConfiguration.UpdateMGSConfiguration(mvm.GetMGSConfigurationFromViewModel(), true, false);
                            // Extenders dropped from the setup in the dialog still carry its
                            // settings, so each is cleaned after the update.
                            foreach (IMouseGlideNSwitchExtender removed in mvm.DeletedExtenders)
                            {
                                // The ext. was removed from the MGSCFG, so ensure it is not part of the ext. settings anymore
                                MGSConfiguration.EnsureProperMgsConfigOnExtender(removed);
                            }
                            RaisePropertyChanged("MGSConfigurations");
                        }
                        MGSConfiguration.SaveAllMGSConfigurations(GlobalSettings.BaseFolderPath, "mouseglideswitch.xml");
                    },
                    () =>
                    {
                        return _selectedmgsconfiguration != null;
                    }
                );
            }
        }

        public AlneVanCommand DeleteMGSCommand
        {
            get
            {
                return new AlneVanCommand("MGS",
                    () =>
                    {
                        // The confirmation text is the message followed directly by the setup
                        // name.
                        if (NavigationService.ShowMessageBox(Strings.MGSDeleteConfirmationMessage + SelectedMGSConfiguration.Name, Strings.MGSDelConfig, KvmMessageBoxButtons.YesNo) == KvmMessageBoxResult.Yes)
                        {
                            MGSConfiguration.DeleteMGSConfiguration(_selectedmgsconfiguration, true);
                            RaisePropertyChanged("MGSConfigurations");
                        }
                        MGSConfiguration.SaveAllMGSConfigurations(GlobalSettings.BaseFolderPath, "mouseglideswitch.xml");
                    },
                    () =>
                    {
                        return _selectedmgsconfiguration != null;
                    }
               );
            }
        }
    }
}
