/*
 * Settings store for Scalable extenders that adds nothing to MCSCSettings.
 */
namespace KVM.Protocol.Classes.Extender.MC_Scalable.Scalable
{
    internal class SCSettings : MCSCSettings
    {
        public SCSettings(BaseMCSCKvmExtender extender) : base(extender)
        {
        }
    }
}
