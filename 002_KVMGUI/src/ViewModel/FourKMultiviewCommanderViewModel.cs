using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight.Ioc;
using KVM.GUI.Localization;
using KVM.GUI.Utils;
using KVM.Protocol;
using KVM.Protocol.Classes.Features;
using KVM.Utilities;
using CommonServiceLocator;

namespace KVM.GUI.ViewModel
{
    /// <summary>
    /// View model for the 4k Multiview Commander
    /// </summary>
    internal class FourKMultiviewCommanderViewModel : KvmViewModelBase
    {
        public override string VmName => Strings.Sidebar4kMultiviewCommander;

        /// <summary>
        /// Initializes a new instance of the FourKMultiviewCommanderViewModel class.
        /// </summary>
        public FourKMultiviewCommanderViewModel() { }

        /// <summary>
        /// Returns a collection of all fourKMultiview Extenders
        /// </summary>
        public ObservableCollection<IMultiviewExtender> UvxExtenders
        {
            get
            {
                // Only remote units that support multiview are listed. The collection is rebuilt
                // on every read, so binding once will not pick up units that appear later.
                return new ObservableCollection<IMultiviewExtender>(
                    GetUIExtenderManager().AllExtenderViewModels
                    .Where(evm => evm.BaseKvmExtender.IsMultiviewSupported && evm.BaseKvmExtender.IsRemote)
                    .Select(evm => evm.BaseKvmExtender as IMultiviewExtender));
            }
        }

        /// <summary>
        /// Command to view the information of the 4kMultiviewCommander twon
        /// </summary>
        public AlneVanCommand ViewInformationCommand { get { return new AlneVanCommand("4kMultiviewCommander", () => { if (NavigationService.OpenDialogWindow(new FourKMultiviewCommanderInfoViewModel(), showOkButton: false, showCancelButton: true, width: 1600, height:800)) NavigationService.Navigate(null, ServiceLocator.Current.GetInstance<MouseGlideSwitchViewModel>()); }); } }
    }
}
