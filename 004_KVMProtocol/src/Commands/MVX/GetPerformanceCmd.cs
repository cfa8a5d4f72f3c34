/*
 * Requests performance counters from a PC and parses the reply. GetPayload sends the 8-byte PC MAC
 * followed by a 4-byte reset word, which is 21930 when reset is requested and 0 otherwise.
 * Deserialize skips one reserved word and then reads eight 32-bit counters into the public fields
 * in declaration order, 36 bytes in all.
 */
using System.Collections.Generic;
using KVM.Protocol.Commands.Factory;
using KVM.Utilities;

namespace KVM.Protocol.Commands.MVX
{
    public class GetPerformanceCmd : LegacyControlProtocolCommand
    {
        private readonly ulong _pcmac;
        private readonly uint _reset;

        public GetPerformanceCmd(KvmCommandFactoryType factoryType, ulong pcmac, bool reset) : base(factoryType, pcmac)
        {
            _reset = (uint) (reset ? 21930 : 0);
            _pcmac = pcmac;
        }

        public uint perf_avg_time;
        public uint perf_max_time;
        public uint perf_flash_time;
        public uint perf_erase_time;
        public uint perf_max_poll_time;
        public uint perf_max_poll_msg;
        public uint perf_avg_time3;
        public uint perf_error_bits;

        /// <summary>
        /// Needed by the generic Deserialize&lt;T&gt; helper, which creates instances through
        /// Activator.CreateInstance; _pcmac and _reset stay zero.
        /// </summary>
        public GetPerformanceCmd()
        {
            
        }
        public override CpuCommandType CommandType => CpuCommandType.GET_PERFORMANCE_CMD;

        public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
        {
            // [RESERVED] 4 bytes
            ByteStream stream = new ByteStream(byt);
            stream.ReadUInt32();
            perf_avg_time = stream.ReadUInt32();
            perf_max_time = stream.ReadUInt32();
            perf_flash_time = stream.ReadUInt32();
            perf_erase_time = stream.ReadUInt32();
            perf_max_poll_time = stream.ReadUInt32();
            perf_max_poll_msg = stream.ReadUInt32();
            perf_avg_time3 = stream.ReadUInt32();
            perf_error_bits = stream.ReadUInt32();
            // Returns null, so any bytes after the 36 consumed are not handed back.
            return null;
        }

        protected override ICollection<byte> GetPayload()
        {
            ByteStream stream = new ByteStream();
            stream.WriteUInt64(_pcmac);
            stream.WriteUInt32(_reset, false);
            return stream.GetBytes();
        }
    }
}
