using KVM.Protocol.Classes;

namespace KVM.Protocol.Interfaces
{
    /// <summary>
    /// Interface for classes participating in a MultiheadGroup
    /// </summary>
    public interface IMultiheadParticipant
    {
        /// <summary>
        /// Set MultiheadGroup
        /// </summary>
        /// <param name="mhg">the Multiheadgroup</param>
        /// <param name="index">Index inside this group</param>
        /// <returns></returns>
        bool SetMultiheadGroup(MultiheadGroup mhg, int index);

        /// <summary>
        /// Remove from Multihead Group (set null)
        /// </summary>
        void RemoveFromMultiheadGroup();

        /// <summary>
        /// Multihead Group this participant is assigned to, null if it not participants
        /// </summary>
        public MultiheadGroup MultiheadGroup { get; set; }

        /// <summary>
        /// Index inside this group
        /// </summary>
        public int MultiheadGroupIndex { get; set; }
    }

}
