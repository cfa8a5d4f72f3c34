using System.Linq;
using KVM.Protocol.Classes.Extender.FlexLine;

namespace KVM.GUI.ViewModel
{
    partial class UpdateManagmentViewModel
    {
        /// <summary>
        /// Switches each selected FlexLine extender that is not updating between FlexLine and
        /// EasyLine; other extenders are left as they are.
        /// </summary>
        private void ToggleFlexEasyOnSelectedExtenders()
        {
            foreach (var ext in SelectedExtenders.Where(ext => !ext.IsUpdating))
            {
                (ext.BaseKvmExtender as BaseFlexKvmExtender)?.ToggleFlexEasy();
            }
            RaisePropertyChanged("SelectedExtenders");
        }
    }
}
