/*
 * Builds the payload of the MGS setup set-request from a VirtualMonitor. The constructor copies
 * the monitor's values into fields at once, so later edits to the monitor do not reach a command
 * that has already been made. GetBytes then writes them as a fixed run of UInt32 values in which
 * position alone identifies each one. UVXCommandFactory wraps the command for sending.
 */
using System.Collections.Generic;
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.Classes.Features;
using KVM.Protocol.ControlProtocolCommands.SetRequest;
using KVM.Protocol.EnumCollection;
using KVM.Utilities;

namespace KVM.Protocol.Commands.Factory
{
    using UVX;

    internal class SetRequestMGSSetupCommand : SetRequestBaseCommand
    {
        private uint _index;
        private byte id;
        private byte active;
        private ushort X;
        private ushort Y;
        private ushort W;
        private ushort H;
        private uint monitor_mac;
        private uint usb_dst;
        private uint _mgsMulticastAddress;
        private bool _save;
        private ExtenderTypes extenderType;
        private int splitheadMemberCount;
        private int splitheadIndex;
        private int splitheadLayout;

        public SetRequestMGSSetupCommand(uint index, VirtualMonitor vmon, bool save)
        {
            this._index = index;
            this.id = vmon.id;
            this.active = vmon.active;
            this.X = vmon.X;
            this.Y = vmon.Y;
            this.W = vmon.W;
            this.H = vmon.H;
            this.monitor_mac = vmon.monitor_mac;
            this.usb_dst = vmon.usb_dst_ip;
            this.extenderType = vmon.ExtenderType;
            this._save = save;
            this.splitheadMemberCount = vmon.SplitheadMemberCount;
            this.splitheadIndex = vmon.SplitheadIndex;
            this.splitheadLayout = vmon.SplitheadLayout;
        }

        public override ushort SubCommand
        {
            get { return (ushort)SetRequestSubCommandType.MgsSetup; }
        }

        /// <summary>
        /// There are fifteen UInt32 writes, so byte and ushort values such as active, id and X are
        /// widened to 32 bits. The order differs from the constructor's: id comes after the
        /// extender type and is followed by a zero, and the splithead values go as index, member
        /// count, layout. The multicast port is always Video0 and is not taken from the monitor.
        /// </summary>
        public override ICollection<byte> GetBytes()
        {
            var stream = new ByteStream();
            stream.WriteUInt32(_index);
            stream.WriteUInt32(active);
            stream.WriteUInt32(X);
            stream.WriteUInt32(Y);
            stream.WriteUInt32(W);
            stream.WriteUInt32(H);
            stream.WriteUInt32(monitor_mac, true);
            stream.WriteUInt32((uint)UDPPort.Video0); // multicast port
            stream.WriteUInt32(usb_dst, true);
            stream.WriteUInt32((uint)extenderType);
            stream.WriteUInt32(id);
            stream.WriteUInt32(0);
            
            stream.WriteUInt32((uint)splitheadIndex);
            stream.WriteUInt32((uint)splitheadMemberCount);
            stream.WriteUInt32((uint)splitheadLayout);

            return stream.GetBytes();
        }
    }
}
