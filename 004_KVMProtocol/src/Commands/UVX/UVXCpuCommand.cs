/*
 * Abstract base for UVX-format commands, which supply their own command type, parsing and
 * serialization. The two-argument Deserialize records the packet sender in Sender before
 * delegating to the subclass parser. The static Deserialize<T> helpers create an instance through
 * its parameterless constructor, parse the bytes into it and return it typed.
 */
using System.Collections.Generic;
using KVM.Utilities;

namespace KVM.Protocol.Commands.UVX
{
    public abstract class UVXCpuCommand : ITransceiveable
    {
        public abstract CpuCommandType CommandType { get; }

        public abstract IEnumerable<byte> Deserialize(IEnumerable<byte> byt);

        public abstract ICollection<byte> GetBytes();

        public ulong Sender { get; set; }

        public IEnumerable<byte> Deserialize(IEnumerable<byte> byt, ulong packetSender)
        {
            Sender = packetSender;
            return Deserialize(byt);
        }

        internal static T Deserialize<T>(IEnumerable<byte> remainingBytes, ulong packetSender) where T : UVXCpuCommand
        {
            UVXCpuCommand cmd = (UVXCpuCommand) System.Activator.CreateInstance(typeof(T));
            cmd.Deserialize(remainingBytes, packetSender);
            return (T) cmd;
        }

        internal static T Deserialize<T>(IEnumerable<byte> remainingBytes) where T : UVXCpuCommand
        {
            UVXCpuCommand cmd = (UVXCpuCommand) System.Activator.CreateInstance(typeof(T));
            cmd.Deserialize(remainingBytes);
            return (T) cmd;
        }
    }
}
