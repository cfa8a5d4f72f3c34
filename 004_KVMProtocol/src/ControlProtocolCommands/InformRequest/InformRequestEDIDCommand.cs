/*
 * Carries EDID data as a whole number of 128-byte blocks. The private setter trims any input to
 * that size, GetBytes re-emits the buffer as 32-bit words, and Deserialize turns received words
 * back into bytes before passing them through the same trimming setter.
 */
using KVM.Protocol.EnumCollection;
using KVM.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace KVM.Protocol.ControlProtocolCommands.InformRequest
{
    public class InformRequestEDIDCommand : InformRequestBaseCommand
    {
        private byte[] _edid;
        public byte[] EDID
        {
            get => _edid;
            // Keeps only complete 128-byte blocks: 300 bytes become 256, and anything under 128 or
            // null leaves EDID null. The length is therefore always a multiple of 4, which the
            // word loops rely on.
            private set
            {
                _edid = null;
                if (value != null)
                {
                    int len = value.Length;
                    len -= len % 128;
                    if (len > 0)
                    {
                        _edid = value.Take(len).ToArray();
                    }
                }
            }
        }

        public InformRequestEDIDCommand() { }
        public InformRequestEDIDCommand(byte[] edid)
        {
            EDID = edid;
        }

        public override ushort SubCommand => (ushort)InformRequestSubCommandType.EDID;

        public override ICollection<byte> GetBytes()
        {
            // A null EDID serializes to an empty list instead of throwing.
            if (EDID != null)
            {
                int count = EDID.Length;
                ByteStream bytStream = new ByteStream();
                for (int index = 0; index < count; index += 4)
                {
                    // BitConverter reads in host byte order; because the length is a multiple of
                    // 128, index + 3 never passes the end.
                    bytStream.WriteUInt32(BitConverter.ToUInt32(EDID, index), false);
                }
                return bytStream.GetBytes();
            }
            return new List<byte>();
        }

        public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
        {
            var data = base.Deserialize(byt);
            var bytStream = new ByteStream(data);
            var retList = new List<byte>();
            int count = data.Count();
            // Iterates over the payload one 4-byte word at a time; 256 payload bytes give 64 reads
            // and 256 bytes of EDID.
            for (int index = 0; index < count; index += 4)
            {
                retList.AddRange(BitConverter.GetBytes(bytStream.ReadUInt32()));
            }
            EDID = retList.ToArray();
            return null;
        }
    }
}
