/*
 * Base for the older request format: subclasses supply GetPayload, and GetBytes frames it. For any
 * factory type except UVX_COMMAND_TYPE the frame starts with a 16-bit command type and a 16-bit
 * size; for UVX the payload is written alone. Deserialize by default returns the incoming bytes
 * unparsed. The static Deserialize<T> builds a subclass through its parameterless constructor and
 * lets that subclass's override parse the bytes.
 */
using System;
using System.Collections.Generic;
using KVM.Protocol.Commands.Factory;
using KVM.Utilities;

namespace KVM.Protocol.Commands.MVX
{
    public class LegacyControlProtocolCommand : ITransceiveable
    {
        protected KvmCommandFactoryType _commandFactoryType; //for legacy

        private readonly UInt64 _mac;


        public virtual CpuCommandType CommandType { get; set; }

        public LegacyControlProtocolCommand(KvmCommandFactoryType factoryType, UInt64 MAC)
        {
            _mac = MAC;
            _commandFactoryType = factoryType;
        }

        public LegacyControlProtocolCommand()
        {
            
        }

        public virtual IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
        {
            return new ByteStream(byt).RemainingBytes();
        }

        /// <summary>
        /// The base returns null, so GetBytes works only on a subclass that overrides this with a
        /// non-null payload.
        /// </summary>
        protected virtual ICollection<byte> GetPayload()
        {
            return null;
        }

        public ICollection<byte> GetBytes()
        {
            ByteStream stream = new ByteStream();
            var payload = GetPayload();

            if (_commandFactoryType != KvmCommandFactoryType.UVX_COMMAND_TYPE)
            {
                stream.WriteUInt16((ushort) CommandType);

                // The size counts the payload in 32-bit words plus one: a 12-byte payload gives 3
                // + 1 = 4.
                decimal dataSize = Math.Ceiling((decimal) (payload.Count / 4));
                stream.WriteUInt16((ushort) (dataSize + 1)); //4 Request
            }

            stream.WriteBytes(payload);
            return stream.GetBytes();
        }

        internal static T Deserialize<T > (IEnumerable<byte> remainingBytes) where T : LegacyControlProtocolCommand
        {
            LegacyControlProtocolCommand cmd = (LegacyControlProtocolCommand) System.Activator.CreateInstance(typeof(T));
            cmd.Deserialize(remainingBytes);
            return (T) cmd;
        }
        

    }
}
