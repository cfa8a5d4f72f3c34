/*
 * Concrete UVX extender that supplies the UVX firmware update type and never blocks switching.
 */
using KVM.Protocol.Commands.Factory;
using KVM.Protocol.Interfaces;
using KVM.Protocol.Classes.Extender.UVX;
using KVM.Protocol.Update;
using KVM.Protocol.EnumCollection;
using KVM.Utilities;

namespace KVM.Protocol.Classes.Extender.UVX
{
    public class UVXKvmExtender : BaseUVXKvmExtender
    {
        public UVXKvmExtender() : base(initTTL: true)
        {
        }

        public UVXKvmExtender(bool initTTL = true)
            : base(initTTL)
        {
        }

        public override BaseKvmUpdate CreateKvmUpdate(string filename)
        {
            return new KvmUVXUpdate(filename);
        }

        public override bool IsSwitchingAllowed(IKvmExtender partnerToConnect)
        {
            // Every partner is accepted, with no user or security-level check, so partnerToConnect
            // may even be null.
            return true;
        }
    }
}
