/*
 * Shows an extender's details in a popup and lets the user rename it. The constructor copies the
 * display values from the given extender view model once, so later changes there do not reach the
 * popup. Editing Name re-announces SetNameCommand, whose enable check needs a non-empty name;
 * running it writes the name to the underlying extender and saves its general settings.
 */
using GalaSoft.MvvmLight.CommandWpf;
using KVM.Protocol.Classes.Extender.UVX;
using KVM.GUI.Utils;
using KVM.GUI.ViewModel.TreeView;

namespace KVM.GUI.ViewModel.General
{
    internal class ExtenderInfoPopupViewModel : KvmViewModelBase
    {
        public override string VmName
        {
            get { return "ExtenderInfoPopup"; }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                Set(ref _name, value, false);
                // Bindings re-read SetNameCommand, get a new command object and so re-check that
                // the name is not empty.
                RaisePropertyChanged("SetNameCommand");
            }
        }
        public string Id { get; set; }
        public string Version { get; set; }
        public string State { get; set; }
        public string PartnerName { get; set; }
        public string AdditionalInformation { get; set; }

        private ExtenderViewModelBase _model;
        private string _name;

        public ExtenderInfoPopupViewModel(ExtenderViewModelBase model)
        {
            _name = model.Name;
            Id = model.Id;
            Version = model.VersionUI;
            State = model.ExtenderStateText;
            PartnerName = model.PartnerName;
            AdditionalInformation = model.AdditionalInformationUI;
            _model = model;
        }

        public AlneVanCommand SetNameCommand
        {
            get
            {
                return new AlneVanCommand("ExtenderInfopopUp",
                    () =>
                    {
                        _model.BaseKvmExtender.Name = Name;
                        // Writes the new name to the extender, which keeps it among its general
                        // settings.
                        _model.BaseKvmExtender.SaveSettings(UvxSaveType.GENERAL_SETTINGS, true);
                    }, 
                    () => !string.IsNullOrEmpty(Name));
            }
        }

        
    }
}
