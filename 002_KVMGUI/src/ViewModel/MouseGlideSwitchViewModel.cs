/*
 * Reads the setup list from KvmProtocol.MgsConfigManager afresh on every access and tracks one
 * selected setup. The create and edit commands open MouseGlideSwitchEditViewModel in a 1600 by 800
 * dialog and save only when the dialog returns true. The delete command saves only after a Yes in
 * a message box. After each save the view is told to reload MGSConfigurations. Changing the
 * selection re-notifies the edit and delete commands, so their enablement follows whether a setup
 * is selected.
 */
using GalaSoft.MvvmLight.CommandWpf;
using KVM.GUI.Localization;
using KVM.GUI.Utils;
using KVM.Protocol;
using KVM.Protocol.Classes;
using KVM.Protocol.Classes.Features;
using System.Collections.ObjectModel;

namespace KVM.GUI.ViewModel
{
    /// <summary>
    /// Sidebar page listing glide-and-switch setups; each command opens an edit dialog or asks for
    /// confirmation, and the MGS manager keeps the setups in the database.
    /// </summary>
    internal class MouseGlideSwitchViewModel : KvmViewModelBase
    {
        private MgsConfig _selectedmgsconfiguration;

        public override string VmName
        {
            get { return Strings.SidebarMouseglideSwitch; }
        }

        public MouseGlideSwitchViewModel()
        {
            SelectedMGSConfiguration = null;
        }

        public ObservableCollection<MgsConfig> MGSConfigurations
        {
            get
            {
                // A new collection is built on each read, so the view only shows changes after
                // MGSConfigurations is notified.
                return new ObservableCollection<MgsConfig>(KvmProtocol.MgsConfigManager.MgsConfigurations);
            }
        }

        public MgsConfig SelectedMGSConfiguration
        {
            get
            {
                return _selectedmgsconfiguration;
            }
            set
            {
                Set(ref _selectedmgsconfiguration, value, false, "SelectedMGSConfiguration");
                // The command getters create new commands; notifying them lets the view pick up
                // commands whose CanExecute reflects the new selection.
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
                        // A false result leaves the stored setups unchanged.
                        if (NavigationService.OpenDialogWindow(mvm, false, true, 1600, 800))
                        {
                            MgsConfig conf = mvm.GetMGSConfigurationFromViewModel();
                            // The setup is added first and only then passed to
                            // UpdateMGSConfiguration.
                            KvmProtocol.MgsConfigManager.AddMGSConfiguration(conf);
                            // A new setup is sent to its extenders.
                            KvmProtocol.MgsConfigManager.UpdateMGSConfiguration(conf, true, true);
                            RaisePropertyChanged("MGSConfigurations");
                        }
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
                            // The edited setup is only updated, not added again, and the last
                            // argument is false where creation passes true.
                            KvmProtocol.MgsConfigManager.UpdateMGSConfiguration(mvm.GetMGSConfigurationFromViewModel(), true, false);
                            foreach (IMouseGlideNSwitchExtender removed in mvm.DeletedExtenders)
                            {
                                // The ext. was removed from the MGSCFG, so ensure it is not part of the ext. settings anymore
                                KvmProtocol.MgsConfigManager.EnsureProperMgsConfigOnExtender(removed);
                            }
                            RaisePropertyChanged("MGSConfigurations");
                        }
                    },
                    () =>
                    {
                        // Edit and delete need a selection, and the selection is null after
                        // construction.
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
                        // The setup's name is appended to the confirmation text; any answer other
                        // than Yes leaves the setup in place.
                        if (NavigationService.ShowMessageBox(Strings.MGSDeleteConfirmationMessage + SelectedMGSConfiguration.Name, Strings.MGSDelConfig, KvmMessageBoxButtons.YesNo) == KvmMessageBoxResult.Yes)
                        {
                            KvmProtocol.MgsConfigManager.DeleteMGSConfiguration(_selectedmgsconfiguration, true);
                            RaisePropertyChanged("MGSConfigurations");
                        }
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
