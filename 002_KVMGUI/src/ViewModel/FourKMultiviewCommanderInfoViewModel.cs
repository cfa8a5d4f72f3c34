using System.Linq;
using KVM.GUI.Localization;
using KVM.GUI.Utils;
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.Classes.Features;
using KVM.Utilities;

namespace KVM.GUI.ViewModel
{
    /// <summary>
    /// View model for the 4k Multiview Commander
    /// </summary>
    internal class FourKMultiviewCommanderInfoViewModel : KvmViewModelBase
    {
        public override string VmName => Strings.MultiviewCommanderInformation;

        /// <summary>
        /// Initializes a new instance of the FourKMultiviewCommanderInfoViewModel class.
        /// </summary>
        public FourKMultiviewCommanderInfoViewModel() { }

        /// <summary>
        /// Returns a collection of all extenders, that support multiview
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<IMultiviewExtender> Extenders
        {
            get
            {
                // Builds a new collection on every read, so the view only sees changes when this
                // property is read again. Lists only units whose multiview is currently disabled;
                // the cast assumes every multiview-capable extender implements IMultiviewExtender.
                return new System.Collections.ObjectModel.ObservableCollection<IMultiviewExtender>(
                    GetUIExtenderManager().AllExtenderViewModels
                    .Where(e => e.BaseKvmExtender.IsMultiviewSupported)
                    .Select(e => e.BaseKvmExtender as IMultiviewExtender)
                    .Where(mv => !mv.IsMultiviewEnabled));
            }
        }

        /// <summary>
        /// Returns a collection of all extenders, that support multiview
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<IMultiviewExtender> MvExtenders
        {
            get
            {
                // Counterpart of Extenders: the same multiview-capable units, but only those with
                // multiview enabled. Between them the two lists hold each capable unit exactly
                // once.
                return new System.Collections.ObjectModel.ObservableCollection<IMultiviewExtender>(
                    GetUIExtenderManager().AllExtenderViewModels
                    .Where(e => e.BaseKvmExtender.IsMultiviewSupported)
                    .Select(e => e.BaseKvmExtender as IMultiviewExtender)
                    .Where(mv => mv.IsMultiviewEnabled));
            }
        }
    }
}
