/*
 * Each protocol family supplies its own implementation of this interface, named by FactoryType.
 * Every method returns an ITransceiveable that callers hand to KvmProtocol.Send together with a
 * target ID and a port, as the UVX extender does with the CPU port. An extender keeps one factory
 * in CommandFactory, so a given call builds the framing that extender expects.
 */
using KVM.Protocol.Classes.Extender.UVX;
using KVM.Protocol.Classes.Features;
using KVM.Protocol.Commands.MVX;
using KVM.Protocol.EnumCollection;
using KVM.Utilities;
using System.Collections.Generic;

namespace KVM.Protocol.Commands.Factory
{
    /// <summary>
    /// Builds the commands sent to an extender, in the framing of the extender's protocol.
    /// </summary>
    public interface ICommandFactory
    {
        /// <summary>
        /// Identifies which protocol this factory builds for.
        /// </summary>
        KvmCommandFactoryType FactoryType { get; }

        ITransceiveable MakeRebootCommand();
        ITransceiveable MakeUSBSendStringCommand(string stringvalue);
        ITransceiveable MakeLedCommand(bool blinking);
        ITransceiveable MakePerformanceCommand(bool reset = false);
        ITransceiveable MakeGetRequestStatusCommand();
        ITransceiveable MakeGetRequestSettingsStatusCommand();
        ITransceiveable MakeGetRequestDestinationCommand(DestinationChannel channel = DestinationChannel.ALL);
        ITransceiveable MakeGetRequestRegisterCommand(uint StartAdress, uint ReadLength);
        ITransceiveable MakeSetRequestDestinationCommand(uint partnerMac, DestinationChannel channel = DestinationChannel.ALL);
        ITransceiveable MakeSetRequestDestinationCommand(uint partnerMac, DestinationChannel channel = DestinationChannel.ALL, uint port = 0);
        ITransceiveable MakeSetRequestRegisterCommand(uint StartAdress, uint ReadLength, uint[] Data);
        ITransceiveable MakeSetRequestDeviceListCommand(uint PageNo, uint PageMax, uint Length, string[] Names, int maxNameLength);
        ITransceiveable MakeSetRequestShareListCommand(uint PageNo, uint PageMax, uint Length, string[] Names, int maxNameLength, byte[] accessModeOfName);
        ITransceiveable MakeSetRequestLoginCommand(bool isLoggedIn, string userName);
        ITransceiveable MakeGetRequestPreviewCommand(uint RequestNr, uint RowCount, uint YStartPos, ushort totalWidth, ushort totalHeight, uint interpacketGap, ulong PCMAC);
        ITransceiveable MakeSetRequestUserListCommand(uint PageNo, uint PageMax, uint Length, string[] Names, int maxNameLength);
        ITransceiveable MakeSetRequestMessageCommand(SetRequestMessageType msgType, string msgText, uint displayTimeout);
        /// <summary>
        /// Settings are addressed by string key; setting a value also needs its data type.
        /// </summary>
        ITransceiveable MakeGetRequestSettingCommand(string key);
        ITransceiveable MakeSetRequestSettingCommand(string key, UvxGeneralSettingsDataType dataType, object value);
        /// <summary>
        /// DisconnectMvMonitor uses this with both addresses set to 0 to clear a multiview monitor.
        /// </summary>
        ITransceiveable MakeSetRequestMVCSetupCommand(byte id, uint videoMac, uint usbDstMac);
        ITransceiveable MakeSetRequestMVCSetupCommand(byte id, uint videoMac, uint usbDstMac, uint port);
        /// <summary>
        /// SendCompleteMGSConfigurationForMultiview builds one VirtualMonitor per multiview
        /// monitor, and that monitor is sent through this method.
        /// </summary>
        ITransceiveable MakeSetRequestMGSSetupCommand(uint index, VirtualMonitor vmon, bool save);
        ITransceiveable MakeGetRequestMVCSetupCommand(byte id);
        ITransceiveable MakeGetRequestMGSSetupCommand(uint index);
        ITransceiveable MakeInformRequestLocalUpdateCommand(UpdateHDRType hdrType, uint hdrParam, ICollection<byte> dataBuffer = null);
        ITransceiveable MakeLegacyCommand(LegacyControlProtocolCommand cmd);
        /// <summary>
        /// With no bytes this builds the EDID request; with bytes it builds the upload, matching
        /// RequestEDID and SetEDID.
        /// </summary>
        ITransceiveable MakeInformRequestEDIDCommand(byte[] edid = null);
        ITransceiveable MakeSetRequestVsfSetupCommand(ScalableMonitor monitor);
        ITransceiveable MakeSetRequestVsfSetupResetCommand(uint windowIndex);
        ITransceiveable MakeGetRequestVsfSetupCommand(uint index);
        ITransceiveable MakeSetRequestZoomCommand(uint address, uint width, uint height);
        ITransceiveable MakeInformRequestActiveManagerRunningCommand();
        ITransceiveable MakeSetRequestExtenderMessageCommand(string text);
    }
}
