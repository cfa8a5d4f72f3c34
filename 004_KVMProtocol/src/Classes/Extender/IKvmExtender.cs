/*
 * Declares the contract of one KVM extender: identity and product-family flags, partner links for
 * video, audio, USB and RS232, register-backed display and USB settings, session and user, preview
 * images, firmware update, and multiview and multihead membership. It extends
 * INotifyPropertyChanged, and OnPropertyChanged is public so the change can be raised from outside
 * the implementing class. The audio, RS232, USB and video links each come as a settable ExtenderId
 * property beside a read-only IKvmExtender property of the same stem. PreviewPartnerID and
 * StaticPartnerAddress have no object counterpart.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using KVM.Protocol.Classes.Extender.UVX;
using KVM.Protocol.Classes.Serialization;
using KVM.Protocol.Commands.Factory;
using KVM.Protocol.EnumCollection;
using KVM.Protocol.Interfaces;
using KVM.Protocol.PermissionSystem;
using KVM.Protocol.Preview;
using KVM.Protocol.Update;
using KVM.Utilities;

namespace KVM.Protocol.Classes.Extender
{
    public interface IKvmExtender : IVideoDestination, INotifyPropertyChanged, IExtenderObject, IDisplayNameObject, IMultiheadParticipant, IStaticPartnerEnabledObject, ISplitHeadParticipant
    {
        bool Active { get; }
        ExtenderId ExtenderID { get; set; }
        IKvmExtender AudioPartner { get; }
        ExtenderId AudioPartnerID { get; set; }

        /// <summary>
        /// The two overloads differ only by the UDPPort argument; the first leaves the port out.
        /// </summary>
        void ConnectChannelTo(uint destinationAddress, DestinationChannel Channel);
        void ConnectChannelTo(uint destinationAddress, DestinationChannel Channel, UDPPort port);
        void SetDefaultChannels();

        ICommandFactory CommandFactory { get; }
        Session CurrentSession { get; set; }
        User CurrentUser { get; }
        DDCSetting DDC { get; set; }
        string DDCMonitorName { get; }
        string ExtenderObjectTypeString { get; }
        uint FWChecksum { get; }
        uint Hardware { get; set; }
        bool HasProtocolVersionConflict { get; }
        string Id { get; }
        bool IsBlinking { get; }
        bool IsConnected { get; }
        bool IsMulticastState { get; }
        bool IsMultihead { get; }
        bool IsMultiheadMaster { get; }
        bool IsMultiheadSlave { get; }
        /// <summary>
        /// Enabled can be set, while IsMultiviewSupported beside it is read-only.
        /// </summary>
        bool IsMultiviewEnabled { get; set; }
        bool IsMultiviewSupported { get; }
        bool IsMvx { get; }
        bool IsMvxCopper { get; }
        bool IsMvxFiber { get; }
        bool IsMx { get; }
        bool IsMxCopper { get; }
        bool IsMxFiber { get; }
        bool IsPassiveMulticast { get; }
        bool IsPreviewRequestRunning { get; }
        bool IsRemote { get; }
        bool IsSvx { get; }
        bool IsUpdating { get; }
        bool IsUvx { get; }
        bool IsUvxCopper { get; }
        bool IsUvxFiber { get; }
        bool IsMCFiber { get; }
        uint KeyboardLayout { get; set; }
        BackupExtenderConnection LastExtenderConnection { get; set; }
        /// <summary>
        /// Nullable, so callers must check HasValue before reading the time.
        /// </summary>
        DateTime? LastPingReceived { get; }
        DateTime? LastRequestStatusSentDateTime { get; }
        uint LocAudioGain { get; set; }
        IKvmExtender MessageTarget { get; set; }
        MulticastGroup MulticastGroup { get; set; }
        MulticastGroup MulticastGroupVideo1 { get; set; }
        string Name { get; set; }
        bool PowerSave { get; set; }
        KvmPreviewImage PreviewImage { get; set; }
        ExtenderId PreviewPartnerID { get; set; }
        ProductType ProductType { get; }
        uint ProtocolVersion { get; }
        string ProtocolVersionConflictMessage { get; }
        /// <summary>
        /// The only Register_ member without a setter; its type is the ushort-backed DisplayState
        /// enum.
        /// </summary>
        DisplayState Register_DisplayState { get; }
        uint Register_HDisp { get; set; }
        uint Register_HTotal { get; set; }
        /// <summary>
        /// The only Register_ number typed ushort; the other register numbers are uint.
        /// </summary>
        ushort Register_MulticastGroupID { get; set; }
        bool Register_SerialTxdDtrFixed_Enabled { get; set; }
        bool Register_SerialTxdDtrFixed_Value { get; set; }
        ExtenderId StaticPartnerAddress { get; set; }
        bool Register_USBLowSpeed { get; set; }
        uint Register_VDisp { get; set; }
        uint Register_VTotal { get; set; }
        uint RemAudioGain { get; set; }
        IKvmExtender Rs232Partner { get; }
        ExtenderId Rs232PartnerID { get; set; }
        uint SavedSwitchingManagerAddress { get; set; }
        uint SavedVersion { get; }
        bool ShowlastImage { get; set; }
        uint Status { get; set; }
        string UpdateInfoMessage { get; set; }
        int UpdateStatus { get; }
        bool USBActive { get; }
        uint UsbStatus { get; }
        bool IsUSBPluggedIn { get; }
        IKvmExtender UsbPartner { get; }
        ExtenderId UsbPartnerID { get; set; }
        bool USBSenderLowSpeed { get; }
        bool TransmitEdid { get; set; }
        bool USBHIDMode { get; set; }
        bool USBUriMode { get; }
        uint Version { get; set; }
        ExtenderId VideoPartnerID { get; set; }
        uint VideoHeight { get; }
        uint VideoWidth { get; }
        bool MGSEnableRedFrame { get; set; }
        uint PreviewHeight { get; set; }
        uint PreviewWidth { get; set; }
        AccessModes AccessMode { get; set; }

        /// <summary>
        /// Two events besides PropertyChanged; any other change is reported only through
        /// OnPropertyChanged.
        /// </summary>
        event EventHandler<PreviewImageContentChangedEventArgs> PreviewImageContentChanged;
        event EventHandler<UpdateUILayoutEventArgs> UpdateUILayoutRequested;

        SerializationExtender AsSerializationExtender();
        bool CanCancelUpdateProcess();
        bool CancelGetPreview();
        bool CancelUpdateProcess();
        /// <summary>
        /// requestPartnerStatus defaults to true, so callers who omit it keep that behaviour.
        /// </summary>
        void Disconnect(bool resetLastPartnerExtender, bool requestPartnerStatus = true);
        /// <summary>
        /// Called with only a partner, this uses FULL_ACCESS and connectAsAdmin false.
        /// </summary>
        void DoConnect(IKvmExtender partner, AccessModes accessMode = AccessModes.FULL_ACCESS, bool connectAsAdmin = false);
        void ExecuteUpdate();
        string GetDisplayName(bool forUserInterface);
        void GetPreview();
        IVideoDestination GetVideoPartner();
        bool IsSwitchingAllowed(IKvmExtender partnerToConnect);
        /// <summary>
        /// The packet number is a byte, so it can only range from 0 to 255.
        /// </summary>
        void OnPreviewImageContentReceived(byte packetNumber, List<byte> packetPayload);
        /// <summary>
        /// With [CallerMemberName], a call without an argument passes the calling member's name; an
        /// explicit null is passed as null.
        /// </summary>
        void OnPropertyChanged([CallerMemberName] string propertyName = null);
        bool ReadAllSettings();
        /// <summary>
        /// A call with no arguments means ALL_SETTINGS with saveToExtender true.
        /// </summary>
        void SaveSettings(UvxSaveType type = UvxSaveType.ALL_SETTINGS, bool saveToExtender = true);
        bool Reboot();
        void Refresh();
        void RequestStatus();
        void SelfDisconnect(bool resetLastPartner = true);
        /// <summary>
        /// Unlike SendUpdate this returns a bool; both take noCheck, which defaults to false.
        /// </summary>
        bool SendAndExecuteUpdate(KvmUpdate update, bool noCheck = false);
        void SendUpdate(KvmUpdate update, bool noCheck = false);
        /// <summary>
        /// view is a nullable int and defaults to null.
        /// </summary>
        void Share(IKvmExtender shareExtender, int? view = null);
        void UpdateUI();

        IKvmExtender VideoPartner { get; }

        /// <summary>
        /// Typed as a list of the concrete BaseKvmExtender, not of IKvmExtender.
        /// </summary>
        List<BaseKvmExtender> MultiheadGroupSlaveExtenders { get; }

        bool IsPartner(IKvmExtender extender);
    }
}
