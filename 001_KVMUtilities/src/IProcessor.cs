/*
 * Handler contract: CanHandle screens a type key; Process reports success.
 */
namespace KVM.Utilities
{
    public interface IProcessor<in TType, in TObject>
    {
        bool CanHandle(TType type);
        bool Process(TObject packet);
    }
}
