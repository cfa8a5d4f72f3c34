/*
 * Builds UVX commands for the protocol layer. Nearly every method constructs one control-protocol
 * command from its arguments and wraps it in a UVXControlProtocolCommand, which is what gets sent.
 * Legacy commands such as reboot are first wrapped in a LegacyCommand by MakeLegacyCommand.
 * Several requests read the PC IP address from GlobalSettings.Current when they are made, so a
 * settings change affects only commands built afterwards. Generic settings travel as key, data
 * type and value through SetRequestSettingCommand.
 */
using KVM.Protocol.Classes.Extender.UVX;
using KVM.Protocol.Commands.MVX;
using KVM.Protocol.Commands.UVX;
using KVM.Protocol.ControlProtocolCommands;
using KVM.Protocol.ControlProtocolCommands.GetRequest;
using KVM.Protocol.ControlProtocolCommands.InformRequest;
using KVM.Protocol.ControlProtocolCommands.SetRequest;
using KVM.Protocol.Classes.Features;
using KVM.Protocol.Commands.MVX.MX;
using KVM.Protocol.EnumCollection;
using KVM.Utilities;
using System.Collections.Generic;

namespace KVM.Protocol.Commands.Factory
{
    internal class UVXCommandFactory : ICommandFactory
    {
        /// <summary>
        /// Reported as the factory's type, and also passed into the legacy commands it creates,
        /// such as the reboot command.
        /// </summary>
        public KvmCommandFactoryType FactoryType
        {
            get { return KvmCommandFactoryType.UVX_COMMAND_TYPE; }
        }
        public ITransceiveable MakeRebootCommand()
        {
            // The reboot command carries the PC address from the current global settings at the
            // moment it is made, and goes out wrapped like every other legacy command.
            return MakeLegacyCommand(new DoRebootCommand(FactoryType, GlobalSettings.Current.PCIPAdress));
        }

        public ITransceiveable MakeUSBSendStringCommand(string stringvalue)
        {
            // Sends the string as the value of the usb_send_string setting, typed STRING;
            // MakeSetRequestSettingCommand builds the same kind of command for any other key.
            return new UVXControlProtocolCommand(new SetRequestSettingCommand("usb_send_string", UvxGeneralSettingsDataType.STRING, stringvalue));
        }

        public ITransceiveable MakeLedCommand(bool blinking)
        {
            // The flag becomes the value of the led_identify_enable setting, typed BOOL, so false
            // sends the same command with false as its value.
            return new UVXControlProtocolCommand(new SetRequestSettingCommand("led_identify_enable", UvxGeneralSettingsDataType.BOOL, blinking));
        }

        public ITransceiveable MakePerformanceCommand(bool reset = false)
        {
            return null;
        }

        public ITransceiveable MakeGetRequestStatusCommand()
        {
            // Uses the PC address current at the time of the call; the settings-status and
            // active-manager-running requests do the same.
            return new UVXControlProtocolCommand(new GetRequestStatusCommand(GlobalSettings.Current.PCIPAdress));
        }
        public ITransceiveable MakeGetRequestSettingsStatusCommand()
        {
            return new UVXControlProtocolCommand(new GetRequestSettingsStatusCommand(GlobalSettings.Current.PCIPAdress));
        }
        public ITransceiveable MakeGetRequestDestinationCommand(DestinationChannel channel = DestinationChannel.ALL)
        {
            // The channel enum is cast to its numeric value; leaving it out asks for ALL channels.
            return new UVXControlProtocolCommand(new GetRequestDestinationCommand((uint)channel));
        }

        public ITransceiveable MakeGetRequestRegisterCommand(uint StartAdress, uint ReadLength)
        {
            return new UVXControlProtocolCommand(new GetRequestRegisterCommand(StartAdress, ReadLength));
        }

        /// <summary>
        /// Sends port 0, as the overload below does when no port is given.
        /// </summary>
        public ITransceiveable MakeSetRequestDestinationCommand(uint partnerMac, DestinationChannel channel = DestinationChannel.ALL)
        {
            return new UVXControlProtocolCommand(new SetRequestDestinationCommand(partnerMac, (uint)channel, 0));
        }
        /// <summary>
        /// A non-zero port is passed through unchanged beside the MAC and the channel.
        /// </summary>
        public ITransceiveable MakeSetRequestDestinationCommand(uint partnerMac, DestinationChannel channel = DestinationChannel.ALL, uint port = 0)
        {
            return new UVXControlProtocolCommand(new SetRequestDestinationCommand(partnerMac, (uint)channel, port));
        }


        public ITransceiveable MakeSetRequestRegisterCommand(uint StartAdress, uint ReadLength, uint[] Data)
        {
            return new UVXControlProtocolCommand(new SetRequestRegisterCommand(StartAdress, ReadLength, Data));
        }
        /// <summary>
        /// PageNo, PageMax and Length describe the page of names being sent; maxNameLength is
        /// forwarded with them.
        /// </summary>
        public ITransceiveable MakeSetRequestDeviceListCommand(uint PageNo, uint PageMax, uint Length, string[] Names, int maxNameLength)
        {
            return new UVXControlProtocolCommand(new SetRequestDeviceListCommand(PageNo, PageMax, Length, Names, maxNameLength));
        }
        /// <summary>
        /// Same as the device list, plus the accessModeOfName bytes.
        /// </summary>
        public ITransceiveable MakeSetRequestShareListCommand(uint PageNo, uint PageMax, uint Length, string[] Names, int maxNameLength, byte[] accessModeOfName)
        {
            return new UVXControlProtocolCommand(new SetRequestShareListCommand(PageNo, PageMax, Length, Names, maxNameLength, accessModeOfName));
        }
        public ITransceiveable MakeSetRequestLoginCommand(bool isLoggedIn, string userName)
        {
            return new UVXControlProtocolCommand(new SetRequestLoginCommand(isLoggedIn, userName));
        }

        /// <summary>
        /// Forwards the row window, RowCount rows starting at YStartPos, together with the full
        /// frame size and interpacketGap.
        /// </summary>
        public ITransceiveable MakeGetRequestPreviewCommand(uint RequestNr, uint RowCount, uint YStartPos, ushort totalWidth, ushort totalHeight, uint interpacketGap, ulong PCMAC)
        {
            return new UVXControlProtocolCommand(new GetRequestPreviewCommand(RequestNr, RowCount, YStartPos, totalWidth, totalHeight, interpacketGap));
        }


        public ITransceiveable MakeSetRequestUserListCommand(uint PageNo, uint PageMax, uint Length, string[] Names, int maxNameLength)
        {
            return new UVXControlProtocolCommand(new SetRequestUserListCommand(PageNo, PageMax, Length, Names, maxNameLength));
        }

        public ITransceiveable MakeSetRequestMessageCommand(SetRequestMessageType msgType, string msgText, uint displayTimeout)
        {
            return new UVXControlProtocolCommand(new SetRequestMessageCommand(msgType, msgText, displayTimeout));
        }

        public ITransceiveable MakeGetRequestSettingCommand(string key)
        {
            return new UVXControlProtocolCommand(new GetRequestSettingCommand(key));
        }

        public ITransceiveable MakeSetRequestSettingCommand(string key, UvxGeneralSettingsDataType dataType, object value)
        {
            return new UVXControlProtocolCommand(new SetRequestSettingCommand(key, dataType, value));
        }

        /// <summary>
        /// Defaults to port Video0, the same multicast port that the MGS setup writes.
        /// </summary>
        public ITransceiveable MakeSetRequestMVCSetupCommand(byte id, uint videoMac, uint usbDstMac)
        {
            return new UVXControlProtocolCommand(new SetRequestMVCSetupCommand(id, videoMac, usbDstMac, port:(uint)UDPPort.Video0));
        }

        public ITransceiveable MakeSetRequestMVCSetupCommand(byte id, uint videoMac, uint usbDstMac, uint port)
        {
            return new UVXControlProtocolCommand(new SetRequestMVCSetupCommand(id, videoMac, usbDstMac, port));
        }
        /// <summary>
        /// The VirtualMonitor is copied into the command when it is made, so later changes to it
        /// are not sent.
        /// </summary>
        public ITransceiveable MakeSetRequestMGSSetupCommand(uint index, VirtualMonitor vmon, bool save)
        {
            return new UVXControlProtocolCommand(new SetRequestMGSSetupCommand(index, vmon, save));
        }
        public ITransceiveable MakeGetRequestMVCSetupCommand(byte id)
        {
            return new UVXControlProtocolCommand(new GetRequestMVCSetupCommand(id));
        }

        public ITransceiveable MakeGetRequestMGSSetupCommand(uint index)
        {
            return new UVXControlProtocolCommand(new GetRequestMGSSetupCommand(index));
        }

        /// <summary>
        /// dataBuffer defaults to null and is passed on as is.
        /// </summary>
        public ITransceiveable MakeInformRequestLocalUpdateCommand(UpdateHDRType hdrType, uint hdrParam, ICollection<byte> dataBuffer = null)
        {
            return new UVXControlProtocolCommand(new InformRequestLocalUpdate(hdrType, hdrParam, dataBuffer));
        }

        /// <summary>
        /// Wraps twice: the legacy command goes inside a LegacyCommand, which then goes inside a
        /// UVXControlProtocolCommand like any other.
        /// </summary>
        public ITransceiveable MakeLegacyCommand(LegacyControlProtocolCommand cmd)
        {
            return new UVXControlProtocolCommand(new LegacyCommand(cmd));
        }

        public ITransceiveable MakeInformRequestEDIDCommand(byte[] edid = null)
        {
            return new UVXControlProtocolCommand(new InformRequestEDIDCommand(edid));
        }

        public ITransceiveable MakeSetRequestVsfSetupCommand(ScalableMonitor monitor)
        {
            // The VSF setup is set from a whole ScalableMonitor, while reset and get address one
            // window by index.
            return new UVXControlProtocolCommand(new SetRequestVsfSetup(monitor));
        }

        public ITransceiveable MakeSetRequestVsfSetupResetCommand(uint windowIndex)
        {
            return new UVXControlProtocolCommand(new SetRequestVsfSetupResetCommand(windowIndex));
        }

        public ITransceiveable MakeGetRequestVsfSetupCommand(uint index)
        {
            return new UVXControlProtocolCommand(new GetRequestVsfSetupCommand(index));
        }

        public ITransceiveable MakeSetRequestZoomCommand(uint address, uint width, uint height)
        {
            return new UVXControlProtocolCommand(new SetRequestZoomCommand(address, width, height));
        }

        public ITransceiveable MakeInformRequestActiveManagerRunningCommand()
        {
            return new UVXControlProtocolCommand(new InformRequestActiveManagerRunningCommand(GlobalSettings.Current.PCIPAdress));
        }

        public ITransceiveable MakeSetRequestExtenderMessageCommand(string text)
        {
            return new UVXControlProtocolCommand(new SetRequestExtenderMessageCommand(text));
        }
    }
}
