using KVM.Protocol.Commands;

namespace KVM.Protocol.Interfaces
{
    /// <summary>
    /// Handles the CPU commands that arrive over UDP.
    /// </summary>
    public interface ICpuCommandHandler : ICommandHandler<CpuCommandType>
    {
    }
}
