using KVM.Protocol.Classes;

namespace KVM.Protocol.Interfaces
{
    /// <summary>
    /// Interface for classes participating in a SplitheadGroup
    /// </summary>
    public interface ISplitHeadParticipant
    {
        /// <summary>
        /// Set SplitheadGroup
        /// </summary>
        /// <param name="shg">the SplitheadGroup</param>
        /// <param name="index">Index inside this group</param>
        /// <returns></returns>
        bool SetSplitheadGroup(SplitHeadGroup shg, int index);

        /// <summary>
        /// Remove from Splithead Group (set null)
        /// </summary>
        void RemoveFromSplitheadGroup();

        /// <summary>
        /// Splithead Group this participant is assigned to
        /// </summary>
        public SplitHeadGroup SplitheadGroup { get; set; }

        /// <summary>
        /// Index inside this Group
        /// </summary>
        public int SplitheadGroupIndex { get; set; }
    }

}
