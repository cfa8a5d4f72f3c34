/*
 * Base for commands read from and written to MVX CPU packets. Each one has a command type, turns
 * itself into bytes, and parses bytes while remembering which sender the packet came from.
 */
using System;
using System.Collections.Generic;
using KVM.Utilities;

namespace KVM.Protocol.Commands.MVX
{


    public abstract class MVXCpuCommand : ITransceiveable
    {
        public abstract CpuCommandType CommandType { get; }
        public ulong Sender { get; set; }
        /// <summary>
        /// Sets Sender before parsing so that subclasses can use it inside their own Deserialize,
        /// for example in an exception.
        /// </summary>
        public IEnumerable<byte> Deserialize(IEnumerable<byte> byt, ulong packetSender)
        {
            Sender = packetSender;
            return Deserialize(byt);
        }

        /// <summary>
        /// Creates T through Activator.CreateInstance, so T needs a public parameterless
        /// constructor or this throws; the remaining bytes the parse returns are discarded.
        /// </summary>
        internal static T Deserialize<T>(IEnumerable<byte> remainingBytes, ulong packetSender) where T : MVXCpuCommand
        {
            var o = (MVXCpuCommand)Activator.CreateInstance(typeof(T));
            o.Deserialize(remainingBytes, packetSender);
            return (T)o;
        }

        internal static T Deserialize<T>(IEnumerable<byte> remainingBytes) where T : MVXCpuCommand
        {
            var o = (MVXCpuCommand)Activator.CreateInstance(typeof(T));
            o.Deserialize(remainingBytes);
            return (T)o;
        }

        public abstract IEnumerable<byte> Deserialize(IEnumerable<byte> byt);
        public abstract ICollection<byte> GetBytes();
    }
}
