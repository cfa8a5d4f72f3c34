/*
 * Local-side MX extender. It has no configurable partner address, and it allows a switch unless
 * its own USB partner has a current user and the security check rejects the connecting extender's
 * current user.
 */
using KVM.Protocol.Interfaces;

using System;

namespace KVM.Protocol.Classes.Extender.MX
{
    [Serializable]
    public class MXKvmLocalExtender : BaseMXKvmExtender
    {
        public MXKvmLocalExtender() : base(initTTL: true)
        {
        }

        public MXKvmLocalExtender(bool initTTL = true)
            : base(initTTL)
        {
        }

        public override ExtenderId StaticPartnerAddress
        {
            get
            {
                // Always 0; assigning any value throws NotSupportedException.
                return 0ul;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public override bool IsSwitchingAllowed(IKvmExtender partnerToConnect)
        {
            IKvmExtender usbPartner = UsbPartner;
            // A free USB partner allows switching whatever the user. partnerToConnect is
            // dereferenced only when this extender's USB partner has a user.
            if (usbPartner != null && usbPartner.CurrentUser != null && !IsAllowedAccordingToUserSecurityLevel(partnerToConnect.CurrentUser))
            {
                return false;
            }
            return true;
        }
    }
}
