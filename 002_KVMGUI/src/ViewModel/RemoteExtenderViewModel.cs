using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.Classes.Features;

namespace KVM.GUI.ViewModel
{
    /// <summary>
    /// A remote (console side) extender; a 4K multiview remote shows its four pictures as parts,
    /// each of which can be chosen on its own.
    /// </summary>
    internal class RemoteExtenderViewModel : ExtenderViewModelBase
    {
        /// <summary>
        /// The multiview shows four pictures, two by two, with the monitor ids 0 to 3.
        /// </summary>
        private const byte C_MV_PART_COUNT = 4;

        private readonly List<MVCExtenderPartViewModel> _mvcVms = new List<MVCExtenderPartViewModel>();

        public RemoteExtenderViewModel(BaseKvmExtender extender) : base(extender)
        {
            if (extender is IMultiviewExtender)
            {
                for (byte id = 0; id < C_MV_PART_COUNT; id++)
                {
                    var part = new MVCExtenderPartViewModel(this, id);
                    part.PropertyChanged += Part_PropertyChanged;
                    _mvcVms.Add(part);
                }
            }
        }

        public IList<MVCExtenderPartViewModel> MVCVms
        {
            get { return _mvcVms; }
        }

        public override bool MvcEnabled
        {
            get { return BaseKvmExtender.IsMultiviewSupported && BaseKvmExtender.IsMultiviewEnabled; }
        }

        /// <summary>
        /// The chosen part, if any.
        /// </summary>
        public MVCExtenderPartViewModel SelectedMVCVm
        {
            get { return _mvcVms.FirstOrDefault(x => x.Checked); }
        }

        protected override bool IsChosen
        {
            get { return Checked || SelectedMVCVm != null; }
        }

        public void UncheckMVCVMs()
        {
            foreach (var part in _mvcVms)
            {
                part.Checked = false;
            }
        }

        protected override void Unchoose()
        {
            UncheckMVCVMs();
            Checked = false;
        }

        private void Part_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Checked")
            {
                RaisePropertyChanged(nameof(SelectedMVCVm));
            }
        }
    }
}
