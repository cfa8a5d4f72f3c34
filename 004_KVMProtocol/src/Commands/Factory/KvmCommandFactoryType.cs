/*
 * Tells MVX from UVX command factories by 1 and 2; 0 has no name.
 */
namespace KVM.Protocol.Commands.Factory
{
    public enum KvmCommandFactoryType
    {
        MVX_COMMAND_TYPE = 1,
        UVX_COMMAND_TYPE = 2
    }
}
