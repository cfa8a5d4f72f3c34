using KVM.Protocol.Classes.Extender;
using KVM.Protocol.EnumCollection;
using System.Collections.Generic;
using System.Net;

namespace KVM.Protocol.Interfaces
{
    /// <summary>
    /// Implementations are asked CanHandle first; Handle receives the bytes after the command and
    /// length fields.
    /// </summary>
    public interface ICommandHandler<TCommandType>
    {
        /// <summary>
        /// Check the internal lookup table 
        /// if this Class is able to process 
        /// a specific Command
        /// </summary>
        /// <param name="type">The command which shall be processed</param>
        /// <returns></returns>
        bool CanHandle(TCommandType type);


        /// <summary>
        /// Handles the Data for the BESCHRIBUNG Fields
        /// </summary>
        bool Handle(TCommandType cmd, ushort length, ICollection<byte> remainingBytes, IPAddress srcAddress,
            ExtenderId srcId, ushort packetId, UDPPort port);
    }
}
