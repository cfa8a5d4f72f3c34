using GalaSoft.MvvmLight;
using KVM.GUI.Enumerations;
using KVM.GUI.Interfaces;
using KVM.GUI.Model;
using KVM.GUI.Utils;
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.Classes.Features;
using System.Collections.Generic;
using System.Linq;

namespace KVM.GUI.ViewModel
{
    /// <summary>
    /// One part of a multi-view extender, identified by MvId; state, partner and commands are all
    /// read through the parent's multi-view extender.
    /// </summary>
    internal class MVCExtenderPartViewModel : KvmViewModelBase, IExtenderInteraction
    {
        protected readonly ExtenderViewModelBase _parentExtenderViewModel;
        protected readonly IMultiviewExtender _uvxExtender;
        private bool _interactionMode;
        private bool _checked;

        public override string VmName
        {
            get { return "MVCExtenderPartViewModel"; }
        }

        public MVCExtenderPartViewModel(ExtenderViewModelBase parentExtenderViewModel, byte mvPartId)
        {
            _parentExtenderViewModel = parentExtenderViewModel;
            // Stays null when the parent's extender is not multi-view, and most members would then
            // fail when they use it.
            _uvxExtender = parentExtenderViewModel.BaseKvmExtender as IMultiviewExtender;

            MvId = mvPartId;
        }

        internal void Refresh(string propName = null)
        {
            // A null name is passed on as is, and then the partner-related properties are raised
            // every time.
            RaisePropertyChanged(propName);
            RaisePropertyChanged("Partner");
            RaisePropertyChanged("IsConnected");
            RaisePropertyChanged("State");
            RaisePropertyChanged("PartnerName");
        }

        internal virtual void RefreshPartner(string propName = null)
        {
            if (Partner != null)
            {
                Partner.Refresh(propName);
            }
        }
        /// <summary>
        /// Determines if two extenders are connected. 
        /// </summary>
        public virtual bool IsConnected
        {
            get
            {
                return Partner != null && Partner.BaseKvmExtender.Active;
            }
        }
        protected MvMonitor UvxMvMonitor
        {
            get
            {
                // Null when the extender has no monitor for this MvId, which makes Partner null.
                return _uvxExtender.GetMultiviewMonitor(MvId);
            }
        }

        /// <summary>
        /// Gets the partner extender view model.
        /// </summary>
        public virtual LocalExtenderViewModel Partner
        {
            get
            {
                MvMonitor mvMonitor = UvxMvMonitor;
                if (mvMonitor != null)
                {
                    // The partner is the extender whose ID matches the monitor's partner address;
                    // a match that is not a local extender view model also yields null.
                    return GetUIExtenderManager().AllExtenderViewModels.FirstOrDefault(x => x.BaseKvmExtender.ExtenderID == mvMonitor.PartnerAdress) as LocalExtenderViewModel;
                }

                return null;
            }
        }
        /// <summary>
        /// Gets the state.
        /// </summary>
        public ExtenderState State
        {
            get
            {
                // A protocol version conflict wins over every other state, even when the part is
                // active and connected.
                if (_uvxExtender.HasProtocolVersionConflict)
                    return ExtenderState.IncompatibleFWVersion;
                else if (_uvxExtender.Active)
                {
                    //if active and also connected then return connected, else return free
                    if (IsConnected)
                        return ExtenderState.Connected;

                    return ExtenderState.Free;
                }
                return ExtenderState.Disconnected;
            }
        }

        /// <summary>
        /// Gets or sets the interaction mode.
        /// </summary>
        public bool InteractionMode
        {
            get
            {
                return _interactionMode;
            }

            set
            {
                if (_interactionMode != value)
                {
                    _interactionMode = value;
                    // Turning interaction mode off also unchecks the part; turning it on leaves
                    // Checked as it is.
                    Checked &= value;
                    RaisePropertyChanged("ZIndex");
                    RaisePropertyChanged("InteractionMode");
                }
            }
        }
        /// <summary>
        /// Gets or sets whether this part is checked.
        /// </summary>
        public bool Checked
        {
            get
            {
                return _checked;
            }

            set
            {
                if (_checked != value)
                {
                    // The partner and the extender's current monitor are only touched while the
                    // extender is active, but the checked flag changes either way.
                    if (_uvxExtender.Active)
                    {
                        if (Partner != null)
                            Partner.InteractionMode = value;
                        // Only checking makes this part the current monitor; unchecking leaves the
                        // current monitor id unchanged.
                        if (value)
                            _uvxExtender.CurrentMvMonitorId = MvId;
                    }
                    _checked = value;
                    // InteractionMode follows Checked; since _checked already equals value, its
                    // own Checked update does not recurse.
                    InteractionMode = value;
                    RaisePropertyChanged("Checked");
                }
            }
        }

        /// <summary>
        /// Multi-view Id that identifies this part of an MV extender.
        /// </summary>
        public byte MvId { get; private set; }

        /// <summary>
        /// unique identifier that identifies this extender mostly the mac address
        /// </summary>
        public string Id
        {
            get
            {
                return null;
            }
        }


        /// <summary>
        /// name to display in ui
        /// </summary>
        public string DisplayName
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// name to display in ui of the currently connected partner
        /// </summary>
        public string PartnerName
        {
            get
            {
                return Partner?.DisplayName ?? string.Format("<{0}>", Localization.Strings.NotConnected);
            }
        }

        /// <summary>
        /// name to display in ui of the currently connected user
        /// </summary>
        public string CurrentUserName
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Type of Extender-UI object
        /// </summary>
        public ExtenderUIType ExtenderUIType
        {
            get
            {
                return ExtenderUIType.Single;
            }
        }

        /// <summary>
        /// Indicates whether the extender always has a static partner
        /// </summary>
        public bool HasStaticPartner
        {
            get
            {
                return false;
            }
        }

        public bool IsExtenderPart
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Releases current session.
        /// </summary>
        public virtual AlneVanCommand DisconnectCommand
        {
            get
            {
                return new AlneVanCommand("network",
                    new System.Action(() =>
                    {
                        // The partner's disconnect is preferred; only when it cannot run is this
                        // monitor disconnected on the multi-view extender directly.
                        if (Partner.DisconnectCommand.CanExecute(null))
                            Partner.DisconnectCommand.Execute(null);
                        else
                            _uvxExtender.DisconnectMvMonitor(true, MvId, true);

                        // Every checked extender in the manager is cleared after a disconnect, not
                        // just this part.
                        GetUIExtenderManager().UncheckAll();
                        Refresh();
                    }),
                () =>
                {
                    return _uvxExtender.Active && Partner != null;
                }
                );
            }
        }

        private AlneVanCommand EnableFullscreenCommand
        {
            get
            {
                return new AlneVanCommand("network",
                    new System.Action(() =>
                    {
                        _uvxExtender.MvFullscreenId = MvId;
                        RaisePropertyChanged("InteractionCommands");
                    }),
                () =>
                {
                    // Fullscreen is a single id on the extender, so entering it on one part moves
                    // it off any other part.
                    return !(_uvxExtender.MvFullscreenId == MvId);
                }
                );
            }
        }

        private AlneVanCommand DisableFullscreenCommand
        {
            get
            {
                return new AlneVanCommand("network",
                    new System.Action(() =>
                    {
                        // Clearing to null leaves fullscreen for all parts, not just this one.
                        _uvxExtender.MvFullscreenId = null;
                        RaisePropertyChanged("InteractionCommands");
                    }),
                () =>
                {
                    return _uvxExtender.MvFullscreenId == MvId;
                }
                );
            }
        }

        /// <summary>
        /// Provides additional interaction commands.
        /// </summary>
        public List<InteractionCommandEntry> InteractionCommands
        {
            // A new list with new commands on each read; InteractionCommands is raised after
            // fullscreen changes so the menu re-reads the can-execute states.
            get
            {
                return new List<InteractionCommandEntry>()
                {
                    new InteractionCommandEntry(){ Key = "EnableFullscreen", DisplayName = Localization.Strings.EnterFullscreen, Command = EnableFullscreenCommand},
                    new InteractionCommandEntry(){ Key = "DisableFullscreen", DisplayName = Localization.Strings.LeaveFullscreen, Command = DisableFullscreenCommand},
                    new InteractionCommandEntry(){ Key = "Disconnect", DisplayName = Localization.Strings.Disconnect, Command = DisconnectCommand}
                };
            }
        }

        /// <summary>
        /// Indicates if multi-view vid is active.
        /// </summary>
        public bool VIDActive
        {
            // The cast assumes the multi-view extender is also a BaseKvmExtender.
            get { return ((BaseKvmExtender)_uvxExtender).VIDActive; }
        }

        /// <summary>
        /// Indicates if multi-view usb is active.
        /// </summary>
        public bool USBActive
        {
            get { return _uvxExtender.USBActive; }
        }

        /// <summary>
        /// Gets a value indicating whether [USB URI mode].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [USB URI mode]; otherwise, <c>false</c>.
        /// </value>
        public bool USBUriMode
        {
            get
            {
                return _uvxExtender.UsbHidMode;
            }
        }

        /// <summary>
        /// indicates if any or specific multi view part is selected for preview
        /// </summary>
        public bool ShowPreview
        {
            get
            {
                return false;
            }
        }
    }
}
