/*
 * Parses a settings-status response: a 16-long name string followed by a fixed sequence of 32-bit
 * words, in the order the device sends them. Boolean flags are true only when their word is
 * exactly 1, so 2 or any other value reads as false. Video resolution goes into a VideoParameters
 * object that the constructor creates, and bytes after the last word are ignored.
 */
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.EnumCollection;
using KVM.Protocol.Interfaces;
using KVM.Utilities;
using System.Collections.Generic;

namespace KVM.Protocol.ControlProtocolCommands.Response
{
    class ResponseGetRequestSettingsStatusMCSC: ResponseBaseCommand, ISettingsStatus
    {
        private const int NameLength = 16;
        public ResponseGetRequestSettingsStatusMCSC()
        {
            // Created up front because Deserialize writes into it without a null check; setting
            // the property to null would make parsing throw.
            VideoParameters = new VideoParameters();
        }

        public string MyName { get; set; }
        public uint FpgaTemperature { get; set; }
        public VideoParameters VideoParameters { get; set; }
        public bool Link0CanSend { get; set; }
        public bool Link1CanSend { get; set; }
        public bool Power0Up { get; set; }
        public bool Power1Up { get; set; }
        public uint UsbFallbackMode { get; set; }
        public bool UncompressedVideo { get; set; }
        public bool LockEdid { get; set; }
        public uint ReceivedVideo { get; set; }


        public override ushort SubCommand { get => (ushort)ResponseSubCommandType.SettingsStatus; }

        public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
        {
            var bytStream = new ByteStream(base.Deserialize(byt));

            MyName = bytStream.ReadString(NameLength);
            FpgaTemperature = bytStream.ReadUInt32();
            VideoParameters.HActive = bytStream.ReadUInt32();
            VideoParameters.VActive = bytStream.ReadUInt32();
            // Strict comparison with 1: a value of 0xFFFFFFFF gives false.
            Link0CanSend = bytStream.ReadUInt32() == 1;
            Link1CanSend = bytStream.ReadUInt32() == 1;
            Power0Up = bytStream.ReadUInt32() == 1;
            Power1Up = bytStream.ReadUInt32() == 1;
            UsbFallbackMode = bytStream.ReadUInt32();
            UncompressedVideo = bytStream.ReadUInt32() == 1;
            LockEdid = bytStream.ReadUInt32() == 1;
            // Last field read; any remaining payload is dropped, because the method returns null.
            ReceivedVideo = bytStream.ReadUInt32();

            return null;
        }
    }
}
