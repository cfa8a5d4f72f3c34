/*
 * Extender product families, with copper and fiber or single and dual variants as separate
 * members.
 */
namespace KVM.Protocol
{
    /// <summary>
    /// A enum for identifion different extender product families
    /// </summary>
    public enum ProductType
    {
        /// <summary>
        /// SVX is fixed at 0, so every member's value is its position; inserting a member shifts
        /// all values after it.
        /// </summary>
        SVX = 0,
        MVX_Copper,
        MVX_Fiber,
        MX_Copper,
        MX_Fiber,
        UVX_Copper,
        UVX_Fiber,
        MC_Basic,
        MC_Special,
        SC_Basic,
        SmartFlex,
        MasterFlex,
        MaxFlex,
        SmartFlexDual,
        MasterFlexDual,
        MaxFlexDual,
        USBFlex,
        GatewayFlex,
        GateWay2Go,
        SmartEasy,
        MasterEasy,
        MaxEasy,
        SmartEasyDual,
        MasterEasyDual,
        MaxEasyDual,
        EcoFlex,
        SC_Pro,
        UNKNOWN
    }

}
