/*
 * Builds the MVC setup set-request payload: the id, the video MAC and the port as UInt32 values,
 * with the USB destination MAC and a zero appended only when that MAC is non-zero.
 */
using KVM.Protocol.EnumCollection;
using System.Collections.Generic;
using KVM.Protocol.ControlProtocolCommands.SetRequest;
using KVM.Utilities;

namespace KVM.Protocol.Commands.Factory
{
    using UVX;
    internal class SetRequestMVCSetupCommand : SetRequestBaseCommand
    {
        private byte _id;
        private uint _videoMac;
        private readonly uint _usbDstMac;
        private uint _port;

        public SetRequestMVCSetupCommand(byte id, uint videoMac, uint usbDstMac, uint port)
        {
            this._id = id;
            this._videoMac = videoMac;
            this._usbDstMac = usbDstMac;
            this._port = port;
        }

        public override ushort SubCommand
        {
            get { return (ushort)SetRequestSubCommandType.MvcSetup; }
        }

        public override ICollection<byte> GetBytes()
        {
            var stream = new ByteStream();
            stream.WriteUInt32(_id);
            stream.WriteUInt32(_videoMac, true);
            stream.WriteUInt32(_port); //port

            // A zero USB MAC leaves the payload at three values instead of five, for example 12
            // bytes rather than 20.
            if (_usbDstMac > 0)
            {
                stream.WriteUInt32(_usbDstMac, true);
                stream.WriteUInt32(0);
            }
            return stream.GetBytes();
        }
    }
}
