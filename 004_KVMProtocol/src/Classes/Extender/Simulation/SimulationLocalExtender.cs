namespace KVM.Protocol.Classes.Extender.Simulation {
    /// <summary>
    /// Extender simulation class for local PMs only
    /// </summary>
    public class SimulationLocalExtender : BaseSimulationExtender {
        public SimulationLocalExtender(BaseKvmExtender newExtender)
            : base(newExtender, false) {
        }

        public SimulationLocalExtender()
            : base(false) {
        }

        protected override void PreSpecificDoConnectLogic(IKvmExtender partner, bool wasAutoConnect = false) {
            //check if connection is allowed by security level
            if (!IsSwitchingAllowed(partner)) {
                Logger.Info("Connect not allowed according to user's SecurityLevel!");
                // Returning here also skips the base connect logic, so a denied switch changes
                // nothing.
                return;
            }

            // Only one branch runs: a current physical unit means the partner's USB unit is never
            // freed.
            if(PhysicalKvmExtender != null) {
                LastPhysicalKvmExtenderBeforeDisconnect = PhysicalKvmExtender;
            } else if(partner.UsbPartner != null) {
                // if our physical extender switches when it was not on us -> disconnect so we are not blocking it anymore
                var partnerSimulation = ((BaseKvmExtender)partner.UsbPartner).GetSimulationExtenderOfPhysicalExtender();
                // Frees the partner's USB unit from a simulation still holding it; with no such
                // simulation nothing happens.
                partnerSimulation?.Disconnect(true, false);
            }

            base.PreSpecificDoConnectLogic(partner, wasAutoConnect);
        }
    }
}
