/*
 * Exposes the extender view models for a pick-one-extender screen, together with header text, an
 * auto-close flag and a selection callback that the caller sets.
 */
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Command;
using KVM.GUI.Localization;
using KVM.Protocol.Classes.Extender;

namespace KVM.GUI.ViewModel
{
    internal class SelectExtenderListViewModel : KvmViewModelBase
    {
        public ObservableCollection<ExtenderViewModelBase> AllExtenders
        {
            // Reads through to GetUIExtenderManager() on every get instead of storing the
            // collection.
            get { return GetUIExtenderManager().AllExtenderViewModels; }
        }

        public string HeaderInfoText { get; set; }
        public bool AutoCloseWindowOnSelect { get; set; }
        public System.Action<ExtenderViewModelBase> SelectAction { get; set; }

        public override string VmName => "Select Extender";
    }
}
