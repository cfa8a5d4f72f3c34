/*
 * Contract for tracking KVM extenders: it creates and removes them, exposes the associated set and
 * all known extenders, keeps forward lists of inform requests and responses, manages multicast
 * groups, and saves or loads extenders to a file.
 */
using System;
using System.Collections.Generic;
using KVM.Protocol.Classes;
using KVM.Utilities.CustomCollections;
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.Classes.Extender.MC_Scalable.Scalable;
using KVM.Protocol.ControlProtocolCommands.InformRequest;
using KVM.Protocol.ControlProtocolCommands.Response;

namespace KVM.Protocol
{
    public interface IExtenderService
    {
        void BroadcastStatusRequest();

        /// <summary>
        /// The concrete extender class is chosen at runtime by the Type argument; the address,
        /// remote flag, TTL-timer flag and hardware value go to the new instance.
        /// </summary>
        BaseKvmExtender Create(Type extenderTypeToCreate, ulong address, bool isRemote, bool initTTLTimer, uint hardware);

        void Remove(BaseKvmExtender ext);

        SynchronizedObservableCollection<BaseKvmExtender> AssociatedExtenders { get; }

        List<InformRequestBaseCommand> InformRequestForwardList { get; }

        List<ResponseBaseCommand> ResponseForwardList { get; }

        BaseKvmExtender GetAssociatedExtender(ExtenderId address);

        void ResetExtendersTTLTimerIntervall();

        event EventHandler<InformRequestBaseCommand> OnInformRequest;

        /// <summary>
        /// The callback receives a uint and an ExtenderId tied to packets from the given IP.
        /// </summary>
        void OnPacketFromAddress(uint IP, Action<uint, ExtenderId> action);

        List<Classes.MulticastGroup> GetMCGroup();

        List<SCKvmExtender> GetConnectedScalableExtenders(BaseKvmExtender local);

        ServiceResult DeleteAllOfflineExtenders(bool remote, string username);

        /// <summary>
        /// A new multicast group with a free id.
        /// </summary>
        Classes.MulticastGroup CreateMulticastGroup();

        /// <summary>
        /// Every extender seen on the network, associated or not.
        /// </summary>
        IList<BaseKvmExtender> AllExtenders { get; }

        /// <summary>
        /// Makes the given extenders the associated ones and saves them.
        /// </summary>
        void ResetAssociatedExtenders(IList<BaseKvmExtender> associated, IList<BaseKvmExtender> available);

        /// <summary>
        /// Both file operations report their outcome only as a bool.
        /// </summary>
        bool SaveExtendersToFile();

        bool LoadExtendersFromFile();
    }
}
