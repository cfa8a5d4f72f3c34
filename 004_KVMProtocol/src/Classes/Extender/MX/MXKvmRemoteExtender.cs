/*
 * Remote-side MX extender with a freely settable static partner address. Switching is checked
 * against the user of the connecting extender's USB partner, not this extender's own.
 */
using KVM.Protocol.Interfaces;

using System;

namespace KVM.Protocol.Classes.Extender.MX
{
    [Serializable]
    public class MXKvmRemoteExtender : BaseMXKvmExtender
    {
        public MXKvmRemoteExtender()
            : base()
        {
        }

        public MXKvmRemoteExtender(bool initTTL)
            : base(initTTL)
        {
        }

        public override ExtenderId StaticPartnerAddress { get; set; }

        public override bool IsSwitchingAllowed(IKvmExtender partnerToConnect)
        {
            IKvmExtender usbPartner = partnerToConnect.UsbPartner;
            // Switching is allowed when partnerToConnect has no USB partner or that partner has no
            // current user. Otherwise the security-level check on that user decides.
            if (usbPartner != null && usbPartner.CurrentUser != null && !IsAllowedAccordingToUserSecurityLevel(usbPartner.CurrentUser))
            {
                return false;
            }
            return true;
        }
    }
}
