namespace KVM.Protocol.SNMP.Commands
{
    ///  <summary>
    /// 	 Protocol specific command types.
    /// 	 </summary>
    /// 	 <remarks>
    /// 		<para>In accordance with version 2 SNMP extensions certain changes have occurred 
    /// 		to the command/event types used in the SNMP protocol. The detail SNMP PDU types are 
    /// 		present in the Lextm.SharpSnmpLib.Messaging space.</para>
    /// 	 </remarks>
    public enum SnmpCommandType
    {
        /// <summary>
        /// The GET REQUEST
        /// </summary>
        GET_REQUEST = 0xA0,
        /// <summary>
        /// The GET NEXT REQUEST
        /// </summary>
        GET_NEXT_REQUEST = 0xA1,
        /// <summary>
        /// The RESPONSE (Ack)
        /// </summary>
        RESPONSE = 0xA2,
        /// <summary>
        /// The SET REQUEST
        /// </summary>
        SET_REQUEST = 0xA3,
        /// <summary>
        /// The GET BULK REQUEST
        /// </summary>
        GET_BULK_REQUEST = 0xA5,
        /// <summary>
        /// The INFORM REQUEST
        /// </summary>
        INFORM_REQUEST = 0xA6,
        /// <summary>
        /// The TRAP v2 (v1 trap at 0xA4 was ignored)
        /// </summary>
        TRAPv2 = 0xA7,
        /// <summary>
        /// The REPORT that none of the above was recognized
        /// </summary>
        REPORT = 0xA8
    }
}
