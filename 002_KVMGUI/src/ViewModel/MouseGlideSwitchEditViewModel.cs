using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight.Ioc;
using KVM.GUI.Localization;
using KVM.GUI.Utils;
using KVM.Protocol;
using KVM.Protocol.Classes;
using KVM.Protocol.Classes.Features;
using KVM.Protocol.Classes.Extender;

namespace KVM.GUI.ViewModel
{
    /// <summary>
    /// ViewModel for a mouse glide switch config in the XVS series of extenders
    /// </summary>
    internal class MouseGlideSwitchEditViewModel : KvmViewModelBase
    {
        public override string VmName
        {
            get { return Strings.MGSEditConfig; }
        }

        #region Fields
        private List<IMouseGlideNSwitchExtender> _deletedExtenders;
        private string _name;
        private MgsConfig _conf;
        #endregion

        #region Properties
        /// <summary>
        /// List of virtual monitors from several extender's that are in the MouseGlide Switch configuration
        /// </summary>
        public ObservableCollection<VirtualMonitorViewModel> VirtualMonitorViewModels { get; set; }

        /// <summary>
        /// Name of the configuration
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { Set(ref _name, value); }
        }

        /// <summary>
        /// List of extenders that no longer are in this MGS configuration.
        /// ID of the MGS config is deleted and added to extender configuration on save
        /// </summary>
        public List<IMouseGlideNSwitchExtender> DeletedExtenders
        {
            get { return _deletedExtenders; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Ctor to edit a new configuration
        /// </summary>
        public MouseGlideSwitchEditViewModel()
        {
            VirtualMonitorViewModels = new ObservableCollection<VirtualMonitorViewModel>();
            _deletedExtenders = new List<IMouseGlideNSwitchExtender>();
        }

        /// <summary>
        /// Ctor to edit an existing configuration
        /// </summary>
        /// <param name="conf"></param>
        public MouseGlideSwitchEditViewModel(MgsConfig conf)
        {
            // Save configuration for later deletion of extenders
            _conf = conf;
            Name = conf.Name;
            VirtualMonitorViewModels = new ObservableCollection<VirtualMonitorViewModel>();
            foreach (VirtualMonitor virtualMonitor in conf.ConfiguredVirtualMonitors)
            {
                // check if this vmon has an extender we already added. If we already added it then dont add a new vmonviewmodel but 
                // add to the existing one
                if (VirtualMonitorViewModels.Select(virtualMonitorViewModel => virtualMonitorViewModel.Extender).Contains(virtualMonitor.Extender))
                {
                    VirtualMonitorViewModels.First(_vmon => _vmon.Extender == virtualMonitor.Extender).AddMonitor(virtualMonitor);
                }
                else
                {
                    VirtualMonitorViewModels.Add(new VirtualMonitorViewModel(virtualMonitor));
                }
            }
            _deletedExtenders = new List<IMouseGlideNSwitchExtender>();
        }
        #endregion

        /// <summary>
        /// Command to set the resolution of a given virtual monitor
        /// </summary>
        public AlneVanCommand<VirtualMonitorViewModel> ViewResizeWinCommand { get { return new AlneVanCommand<VirtualMonitorViewModel>("MGS", (vmon) =>
        {
            if (vmon == null)
                return;
            // Check if there are more configurations besides this one, since usb can't be resized if in another configuration
            bool moreConfigurations = KvmProtocol.MgsConfigManager.MgsConfigurations.Where(conf => conf != _conf).Any(
                conf => conf.ConfiguredVirtualMonitors.Any(_vmon => _vmon.Extender == vmon.Extender));

            // The third argument allows resizing only when no other configuration uses this
            // extender.
            MouseGlideSwitchResizeVMonViewModel resizeVMonViewModel =
                new MouseGlideSwitchResizeVMonViewModel(vmon.Rect.Width,
                vmon.Rect.Height,
                !moreConfigurations,
                vmon.HasUsb,
                vmon.ShowRedFrame,
                vmon.MouseSpeed);
            if (NavigationService.OpenDialogWindow(resizeVMonViewModel))
            {
                // A copy is changed and then assigned, so that the Rect setter runs instead of the
                // existing rectangle being changed in place.
                var old = new RectangleViewModel(vmon.Rect);
                old.Width = resizeVMonViewModel.Width;
                old.Height = resizeVMonViewModel.Height;
                vmon.Rect = old;
                vmon.HasUsb = resizeVMonViewModel.HasUsb;
                vmon.ShowRedFrame = resizeVMonViewModel.RedFrame;
                vmon.MouseSpeed = resizeVMonViewModel.MouseSpeed;
            }
        }); } }

        /// <summary>
        /// Returns if configuration can be saved
        /// if there is no virtual monitor with attached USB warns user that device will not be automatically switched with other
        /// </summary>
        /// <returns></returns>
        internal bool AllowSave()
        {
            // With no USB-bearing monitor the user must confirm with Yes; any other answer blocks
            // the save.
            if(!VirtualMonitorViewModels.Any(v => v.HasUsb)
                && NavigationService.ShowMessageBox(message: Strings.MGSWarnNoUsb, buttons: KvmMessageBoxButtons.YesNo)
                != KvmMessageBoxResult.Yes)
                return false;
            return true;
        }

        /// <summary>
        /// Command to open a window to bind associated extenders
        /// </summary>
        public AlneVanCommand OpenBindingWinCommand { get { return new AlneVanCommand("MGS", () =>
        {
            MouseGlideSwitchBindViewModel bindWinViewModel = new MouseGlideSwitchBindViewModel(VirtualMonitorViewModels.Select(vmon => vmon.Extender).ToList());
            if (NavigationService.OpenDialogWindow(bindWinViewModel, showOkButton: false, showCancelButton: true, width: 1600, height: 800))
            {
                // All extenders from the view model
                var extenders = bindWinViewModel.AssociatedExtenders.ToList();

                // All vmons, no longer associated with an extender
                foreach (var vmon in VirtualMonitorViewModels.Where(vmon => !extenders.Contains(vmon.Extender)).ToList())
                {
                    // Records the extender of the first real monitor so its membership can be
                    // removed on save; assumes each view model yields at least one monitor.
                    _deletedExtenders.Add(vmon.GetVirtualMonitorsFromViewModel().First().Extender);
                    VirtualMonitorViewModels.Remove(vmon);
                }

                // All extenders added to the vmon without a corresponding virtual monitor 
                foreach (var ext in extenders.Where(ext => !VirtualMonitorViewModels.Select(vmon => vmon.Extender).Contains(ext)).ToList())
                {
                    // Add new vmon view model to the edit view model
                    var new_vmon = new VirtualMonitorViewModel((ext as IMouseGlideNSwitchExtender));
                    // Places the new monitor right of the right-most monitor whose top lies above
                    // the new monitor's height, e.g. a neighbour at X 0 with width 1920 puts it at
                    // X 1920; with none it starts at X 0.
                    var last_vmon = VirtualMonitorViewModels.OrderByDescending(_vmon => _vmon.Rect.Coord.X).FirstOrDefault(_vmon => _vmon.Rect.Coord.Y < new_vmon.Rect.Height);
                    new_vmon.Rect.Coord.X = last_vmon == null ? 0 : last_vmon.Rect.GetEdges().Right;
                    VirtualMonitorViewModels.Add(new_vmon);

                    // Remove from deleted list
                    if (_deletedExtenders.Any(e => e == new_vmon.Extender))
                        _deletedExtenders.Remove(_deletedExtenders.First(e => e == new_vmon.Extender));
                } 
            }
        }); } }

        /// <summary>
        /// Gets the configuration saved in this viewmodel
        /// </summary>
        /// <returns></returns>
        public MgsConfig GetMGSConfigurationFromViewModel()
        {
            // An existing configuration keeps its ID, so saving updates it instead of creating
            // another.
            MgsConfig result = _conf == null ? new MgsConfig(Name) : new MgsConfig(_conf.ID, Name, _conf.MgsMulticastAddress);
            result.ConfiguredVirtualMonitors.Clear();
            foreach (var vmon in VirtualMonitorViewModels)
            {
                foreach (var vmon_real in vmon.GetVirtualMonitorsFromViewModel())
                {
                    // IDs are renumbered 0, 1, 2… in list order on every save; the byte cast wraps
                    // above 255 monitors.
                    vmon_real.id = (byte)result.ConfiguredVirtualMonitors.Count();
                    result.ConfiguredVirtualMonitors.Add(vmon_real);
                }
            }
            return result;
        }
    }
}
