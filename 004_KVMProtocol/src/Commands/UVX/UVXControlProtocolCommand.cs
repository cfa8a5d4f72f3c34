/*
 * Wraps a control-protocol command in the UVX packet header. The constructor picks a random packet
 * ID. GetBytes pads the wrapped command's payload to whole 32-bit words, writes a 20-byte header
 * whose CMD and SUB come from the wrapped command's CpuCommand and SubCommand, and appends the
 * payload. Deserialize handles only the outer header, storing ProtocolVersion and returning the
 * rest for the inner command.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using KVM.Protocol.ControlProtocolCommands;
using KVM.Utilities;
using log4net;

namespace KVM.Protocol.Commands.UVX

{
    internal class UVXControlProtocolCommand : UVXCpuCommand
    {
        private static readonly Random _random = new Random();

        private static readonly ILog _logger =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        public UVXControlProtocolCommand(BaseControlProtocolCommand controlCommand)
        {
            ControlCommand = controlCommand;
            try
            {
                // Next(1, 65000) returns 1 to 64999, which fits a ushort and is never 0; on any
                // exception the ID falls back to a fixed value.
                PacketId = Convert.ToUInt16(_random.Next(1, 65000));
                if (PacketId == 0) throw new Exception("PacketId was 0");
            }
            catch (Exception e)
            {
                _logger.Error("Error in random PacketId generator");
                _logger.Error(e);
                PacketId = 0xcafe; 
            }
           
        }

        public BaseControlProtocolCommand ControlCommand { get;  }
        public ushort PacketId { get; }
        public uint ProtocolVersion { get; set; }

        public override CpuCommandType CommandType => ControlCommand.CpuCommand;

        public override ICollection<byte> GetBytes()
        {
            var stream = new ByteStream();
            var payload = ControlCommand.GetBytes();

            // Pads the collection returned by the wrapped command in place, so that collection
            // must accept Add; a 6-byte payload gets two zero bytes.
            while (payload.Count % 4 != 0)
            {
                payload.Add(0);
            }

            stream.WriteUInt16(0); //Source Physical Processor ID
            // The header written below totals 20 bytes, five 32-bit words, so the size is in
            // words: an 8-byte payload gives 5 + 2 = 7.
            ushort dataLength = (ushort) (5 + payload.Count/4); //5 is number of fields.
            stream.WriteUInt16(dataLength); //8	Packet Size

            stream.WriteUInt16(PacketId); //10	Packet counter
            stream.WriteUInt16(0x10); //12	unknown
            stream.WriteUInt64(0x1111111); //14	Receiver/Sender MAC
            stream.WriteUInt16((ushort) CommandType); //22	CMD
            stream.WriteUInt16(ControlCommand.SubCommand); //24	SUB
            stream.WriteBytes(payload);
            return stream.GetBytes();
        }

        public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
        {
            var str = new ByteStream(byt);
            ProtocolVersion = str.ReadUInt32();
            // PacketSequence
            str.ReadUInt16();
            // Packet Size
            str.ReadUInt16();

            //0x24 - 0x2B -- receiver MAC
            str.ReadMACAddress();

            return str.RemainingBytes();
        }
    }
}
