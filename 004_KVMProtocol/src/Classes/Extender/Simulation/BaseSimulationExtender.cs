/*
 * Stands in for a remote or local KVM extender and, while a physical extender is attached, passes
 * settings, partner addresses and status through to it. With none attached, settings read as
 * false, zero or NONE, and partner addresses and status use the base class's own storage.
 * SetPhysicalKvmExtender attaches or detaches the physical extender, links it back to this object
 * and re-raises its PropertyChanged events. On connect, the physical extender is chosen in this
 * order: the one kept from the last disconnect, then one passed in, then a random one from the
 * simulation extender manager. SelfDisconnect keeps the current one (outside multiview) and then
 * detaches it.
 */
namespace KVM.Protocol.Classes.Extender.Simulation
{
    using System;
    using System.Xml.Serialization;

    using KVM.Protocol.Classes.Features;
    using KVM.Protocol.ControlProtocolCommands.Response;
    using KVM.Protocol.EnumCollection;
    using KVM.Protocol.Simulation;
    using KVM.Utilities;

    /// <summary>
    /// XmlInclude lets XmlSerializer write and read a SimulationLocalExtender where this base type
    /// is declared; the physical extender link is XmlIgnore and so is not serialized.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(SimulationLocalExtender))]

    public abstract class BaseSimulationExtender : BaseKvmExtender
    {
        /// <summary>
        /// This exists to support systems that have physical local extenders that are
        /// powered off after the last connect command has been sent to the simulation
        /// remote extender.
        /// </summary>
        protected BaseKvmExtender LastPhysicalKvmExtenderBeforeDisconnect = null;
        /// <summary>
        /// Null while no physical extender is attached.
        /// </summary>
        public override string ExtenderObjectTypeString => PhysicalKvmExtender?.ExtenderObjectTypeString;

        [XmlIgnore]
        public BaseKvmExtender PhysicalKvmExtender { get; private set; } = null;

        /// <summary>
        /// Reads 0 while no physical extender is attached.
        /// </summary>
        [XmlIgnore]
        public ulong PhysicalKvmExtenderAddress => PhysicalKvmExtender?.Address ?? 0;
        /// <summary>
        /// Passing null unsubscribes from the current physical extender and clears its
        /// CurrentSimulationExtender back link. Passing an extender subscribes to its
        /// PropertyChanged and sets the back link to this object. Either way, Id, State and Status
        /// are raised afterwards, because those values may now come from a different source.
        /// </summary>
        internal void SetPhysicalKvmExtender(BaseKvmExtender extender)
        {
            if (extender == null)
            {
                if (PhysicalKvmExtender != null)
                {
                    PhysicalKvmExtender.PropertyChanged -= PhysicalKvmExtenderOnPropertyChanged;
                    PhysicalKvmExtender.CurrentSimulationExtender = null;
                }

                PhysicalKvmExtender = null;
            }
            else
            {
                PhysicalKvmExtender = extender;
                PhysicalKvmExtender.PropertyChanged += PhysicalKvmExtenderOnPropertyChanged;
                PhysicalKvmExtender.CurrentSimulationExtender = this;

            }

            OnPropertyChanged("Id");
            OnPropertyChanged("State");
            OnPropertyChanged("Status");
        }

        /// <summary>
        /// Forwards each property change of the physical extender under the same name, so bindings
        /// on this object refresh when the physical values change.
        /// </summary>
        private void PhysicalKvmExtenderOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// Each instance seeds from a new Guid, so extenders created in quick succession draw
        /// independent random parts of their address.
        /// </summary>
        private System.Random _randomAddress = new System.Random(Guid.NewGuid().GetHashCode());

        /// <summary>
        /// The address is a non-negative random int plus a fixed offset, and the offset for remote
        /// differs from the one for local. For example, Next() returning 5 with isRemote true gives
        /// 365072220165.
        /// </summary>
        protected BaseSimulationExtender(bool isRemote) : base()
        {

            Address = (ulong)_randomAddress.Next() + (isRemote ? 365072220160UL : 730144440320UL);
            IsRemote = isRemote;
        }

        /// <summary>
        /// newExtender must not be null: after SetPhysicalKvmExtender, its CommandFactory is read
        /// through PhysicalKvmExtender, which would then be null.
        /// </summary>
        protected BaseSimulationExtender(BaseKvmExtender newExtender, bool isRemote)
            : this(isRemote)
        {
            // This constructor attaches through SetPhysicalKvmExtender, so the PropertyChanged
            // subscription and CurrentSimulationExtender back link are made here as well.
            SetPhysicalKvmExtender(newExtender);

            CommandFactory = PhysicalKvmExtender.CommandFactory;
        }

        /// <summary>
        /// The as cast yields null when the protocol's extender manager is not a
        /// SimulationExtenderManager.
        /// </summary>
        protected SimulationExtenderManager ExtenderService => KvmProtocol.ExtenderManager as SimulationExtenderManager;

        /// <summary>
        /// Switching is allowed for every partner, with no checks.
        /// </summary>
        public override bool IsSwitchingAllowed(IKvmExtender partnerToConnect)
        {
            return true;
        }
        /// <summary>
        /// Returns false when no physical extender is attached, since nothing is read.
        /// </summary>
        public override bool ReadAllSettings()
        {
            return PhysicalKvmExtender?.ReadAllSettings() ?? false;
        }

        public override bool Reboot()
        {
            return PhysicalKvmExtender?.Reboot() ?? false;
        }

        /// <summary>
        /// Settings properties from here down read from the physical extender, or return false, 0
        /// or DisplayState.NONE without one. Setters do nothing without one, so a value set while
        /// detached is not kept.
        /// </summary>
        public override bool Register_USBLowSpeed
        {
            get { return PhysicalKvmExtender?.Register_USBLowSpeed ?? false; }
            set
            {
                if (PhysicalKvmExtender != null)
                {
                    PhysicalKvmExtender.Register_USBLowSpeed = value;
                }
            }
        }

        public override bool ShowlastImage
        {
            get { return PhysicalKvmExtender?.ShowlastImage ?? false;}
            set
            {
                if (PhysicalKvmExtender != null)
                {
                    PhysicalKvmExtender.ShowlastImage = value;
                }
            }
        }
        public override bool PowerSave
        {
            get { return PhysicalKvmExtender?.PowerSave ?? false;}
            set
            {
                if (PhysicalKvmExtender != null)
                {
                    PhysicalKvmExtender.PowerSave = value;
                }
            }
        }
        public override uint RemAudioGain
        {
            get { return PhysicalKvmExtender?.RemAudioGain ?? 0; }
            set
            {
                if (PhysicalKvmExtender != null)
                {
                    PhysicalKvmExtender.RemAudioGain = value;
                }
            }
        }
        public override uint LocAudioGain
        {
            get { return PhysicalKvmExtender?.LocAudioGain ?? 0; }
            set
            {
                if (PhysicalKvmExtender != null)
                {
                    PhysicalKvmExtender.LocAudioGain = value;
                }
            }
        }
        public override DisplayState Register_DisplayState
        {
            get { return PhysicalKvmExtender?.Register_DisplayState ?? DisplayState.NONE; }
            set
            {
                if (PhysicalKvmExtender != null)
                {
                    PhysicalKvmExtender.Register_DisplayState = value;
                }
            }
        }
        public override uint Register_HDisp
        {
            get { return PhysicalKvmExtender?.Register_HDisp ?? 0; }
            set
            {
                if (PhysicalKvmExtender != null)
                {
                    PhysicalKvmExtender.Register_HDisp = value;
                }
            }
        }
        public override uint Register_VDisp
        {
            get { return PhysicalKvmExtender?.Register_VDisp ?? 0; }
            set
            {
                if (PhysicalKvmExtender != null)
                {
                    PhysicalKvmExtender.Register_VDisp = value;
                }
            }
        }
        /// <summary>
        /// A simulation extender reports no settings register.
        /// </summary>
        public override uint SettingsRegisterSize { get { return 0; } }


        /// <summary>
        /// Partner addresses fall back to the base storage while detached, so a value set then is
        /// still readable until an extender is attached.
        /// </summary>
        public override ulong VideoPartnerAddress
        {
            get
            {
                if (PhysicalKvmExtender != null)
                {
                    return PhysicalKvmExtender.VideoPartnerAddress;
                }

                return base.VideoPartnerAddress;
            }
            set
            {
                if (PhysicalKvmExtender != null)
                {
                    PhysicalKvmExtender.VideoPartnerAddress = value;
                }
                else
                {
                    base.VideoPartnerAddress = value;
                }
            }
        }

        public override ulong UsbPartnerAddress
        {
            get
            {
                if (PhysicalKvmExtender != null)
                {
                    return PhysicalKvmExtender.UsbPartnerAddress;
                }

                return base.UsbPartnerAddress;
            }
            set
            {
                if (PhysicalKvmExtender != null)
                {
                    PhysicalKvmExtender.UsbPartnerAddress = value;
                }
                else
                {
                    base.UsbPartnerAddress = value;
                }
            }
        }

        public override ulong AudioPartnerAddress
        {
            get
            {
                if (PhysicalKvmExtender != null)
                {
                    return PhysicalKvmExtender.AudioPartnerAddress;
                }

                return base.AudioPartnerAddress;
            }
            set
            {
                if (PhysicalKvmExtender != null)
                {
                    PhysicalKvmExtender.AudioPartnerAddress = value;
                }
                else
                {
                    base.AudioPartnerAddress = value;
                }
            }
        }
        /// <summary>
        /// Connected means bit 1 (value 2) of the status is set, taking the physical status when
        /// attached; status 3 gives true, status 1 gives false.
        /// </summary>
        public override bool IsConnected => ((PhysicalKvmExtender?.Status ?? Status) & 2u) != 0;

        public override uint Status
        {
            get
            {
                if (PhysicalKvmExtender != null)
                {
                    return PhysicalKvmExtender.Status;
                }

               return base.Status;
            }
            // IsConnected and State are raised as well, because both are derived from Status.
            set
            {
                if (PhysicalKvmExtender != null)
                {
                    PhysicalKvmExtender.Status = value;
                }
                else
                {
                    base.Status = value;
                }
                OnPropertyChanged("IsConnected");
                OnPropertyChanged("State");
            }
        }

        /// <summary>
        /// Height comes from the physical VDisp register and width from HDisp; without a physical
        /// extender the base values are used.
        /// </summary>
        [XmlIgnore]
        public override uint VideoHeight
        {
            get
            {
                if (PhysicalKvmExtender != null)
                {
                    return PhysicalKvmExtender.Register_VDisp;
                }

                return base.VideoHeight;
            }
        }

        [XmlIgnore]
        public override uint VideoWidth
        {
            get
            {
                if (PhysicalKvmExtender != null)
                {
                    return PhysicalKvmExtender.Register_HDisp;
                }

                return base.VideoWidth;
            }
        }

        /// <summary>
        /// If no physical extender is attached, one is picked before connecting. The one kept from
        /// the last disconnect is used once and then cleared. If the manager returns no random
        /// extender, a warning is logged and the method returns without calling the base connect
        /// logic, so no connection is made. The base logic always receives the attached physical
        /// extender rather than the argument.
        /// </summary>
        public override void SpecificDoConnectLogic(IKvmExtender partner, bool wasAutoConnect = false, BaseKvmExtender physicalKvmExtender = null)
        {

            if (PhysicalKvmExtender == null)
            {
                if (LastPhysicalKvmExtenderBeforeDisconnect != null)
                {
                    SetPhysicalKvmExtender(LastPhysicalKvmExtenderBeforeDisconnect);
                    LastPhysicalKvmExtenderBeforeDisconnect = null;
                }
                else if (physicalKvmExtender != null)
                {
                    SetPhysicalKvmExtender(physicalKvmExtender);
                }
                else
                {
                    var tempExtender = this.ExtenderService.GetRandomPhysicalLocalKvmExtender(this, partner);

                    if (tempExtender == null)
                    {
                        Logger.Warn("=====>  GetRandomPhysicalLocalKvmExtender() returned null! ");
                        return;
                    }

                    SetPhysicalKvmExtender(tempExtender);
                }

            }

            base.SpecificDoConnectLogic(partner, wasAutoConnect, PhysicalKvmExtender);
        }

        /// <summary>
        /// An explicit physical extender argument takes precedence over the attached one.
        /// </summary>
        internal override void ConnectMultiviewMonitor(IMultiviewExtender multiviewExtender, BaseKvmExtender physicalKvmExtender = null)
        {
            base.ConnectMultiviewMonitor(multiviewExtender, physicalKvmExtender ?? PhysicalKvmExtender);
        }

        /// <summary>
        /// When a physical extender is attached, its address replaces the given local address, so
        /// the connection is made from the physical device.
        /// </summary>
        public override void ConnectExtenderToExtender(IKvmExtender partner, ulong localExtenderAddress)
        {
            ulong exAddress = localExtenderAddress;
            if (PhysicalKvmExtender != null)
            {
                exAddress = PhysicalKvmExtender.Address;
            }
            base.ConnectExtenderToExtender(partner, exAddress);
        }

        [Obsolete]
        protected override void CheckForDuplicateConnections()
        {
        }

        internal override void HandleResponse(ResponseStatusCommand cmd)
        {
            base.HandleResponse(cmd);
        }

        /// <summary>
        /// The physical extender is kept for the next connect only when multiview is off. It is
        /// detached after the base call, so anything the base call reads through the overrides here
        /// still reaches the physical extender.
        /// </summary>
        public override void SelfDisconnect(bool resetLastPartner = true)
        {
            if (PhysicalKvmExtender != null && !IsMultiviewEnabled)
            {
                LastPhysicalKvmExtenderBeforeDisconnect = PhysicalKvmExtender;
            }

            base.SelfDisconnect(resetLastPartner);

            this.SetPhysicalKvmExtender(null);
            
        }

        /// <summary>
        /// Sends a set-request-destination command with address 0 for all channels without preview
        /// to the physical extender; without one, nothing is sent.
        /// </summary>
        protected override void SpecificSelfDisconnectLogic()
        {
            if (PhysicalKvmExtender != null)
            {
                KvmProtocol.Send(PhysicalKvmExtender.Address, CommandFactory.MakeSetRequestDestinationCommand(0, DestinationChannel.ALL_WITHOUT_PREVIEW));
            }
        }

        /// <summary>
        /// Requires an attached physical extender, because its ExtenderID is read without a null
        /// check; the command goes to destinationMacAddress, not to the physical extender.
        /// </summary>
        public override void Connect(ulong destinationMacAddress)
        {
            var cmd = CommandFactory.MakeSetRequestDestinationCommand(KvmProtocol.GetAddressfromID(PhysicalKvmExtender.ExtenderID), DestinationChannel.ALL_WITHOUT_PREVIEW, 0);

            KvmProtocol.Send(destinationMacAddress, cmd);
        }

        /// <summary>
        /// The send timestamp is updated even when no physical extender is attached and nothing is
        /// sent.
        /// </summary>
        public override void RequestStatus()
        {
            if (PhysicalKvmExtender != null)
            {
                KvmProtocol.Send(PhysicalKvmExtender.Address, CommandFactory.MakeGetRequestStatusCommand());
            }

            LastRequestStatusSentDateTime = DateTime.UtcNow;
        }

        public override void Share(IKvmExtender shareExtender, int? view = null)
        {
            base.Share(shareExtender, view);
        }

    }
}
