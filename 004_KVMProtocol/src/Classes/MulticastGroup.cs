using KVM.Protocol.Classes.Extender;
using KVM.Protocol.Classes.Extender.MC_Scalable.MC;
using KVM.Protocol.Classes.Extender.MC_Scalable.Scalable;
using KVM.Protocol.Classes.Extender.MX;
using KVM.Protocol.EnumCollection;
using KVM.Protocol.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace KVM.Protocol.Classes
{
    public class MulticastGroup : IVideoDestination
    {
        private static readonly string startAddress = "224.1.0.0";
        private static readonly string endAddress = "224.1.255.255";
        /// <summary>
        /// Stays null until LoadMCGAddressLimits runs; McAddress adds the group ID to it.
        /// </summary>
        private static IPAddress mcgStartAddress;
        private static IPAddress mcgEndAddress = new IPAddress(0);

        [JsonIgnore]
        public IKvmExtender _mainExtender;

        private int numberOfFreeAddresses;
        private bool closeToEndaddress;

        public static List<uint> ForbiddedIds = new List<uint>();
        /// <summary>
        /// Taken by AddPassivePartner; being static, it serializes additions across all groups, not
        /// only within this one.
        /// </summary>
        private readonly static Object lockVariable = new Object();
        /// <summary>
        /// Taken by RemoveFromGroup and likewise shared by every group.
        /// </summary>
        private readonly static Object lockRemoveVariable = new Object();
        /// <summary>
        /// The receiver last given TransmitEdid = true by AddPassivePartner or RemoveFromGroup, or
        /// null if there is none.
        /// </summary>
        private IKvmExtender _ddcRefExt;
        private List<IKvmExtender> _passiveExtenders = new List<IKvmExtender>();

        [JsonConverter(typeof(IpAddressConverter))]
        public static IPAddress McgStartAddress { get => mcgStartAddress; private set { } }

        /// <summary>
        /// Set by LoadMCGAddressLimits from IpAddressArithmetics.Subtract of the end and start
        /// addresses.
        /// </summary>
        public static int IdMax { get; set; }

        /// <summary>
        /// Recomputed as a side effect whenever McAddress or GetAddress is read; it is true when 5
        /// or fewer addresses follow the group's own address.
        /// </summary>
        public bool CloseToEndaddress { get => closeToEndaddress; set => closeToEndaddress = value; }

        public uint ID { get; set; }

        /// <summary>
        /// Computed on every read and never stored, so changing ID or the static start address
        /// changes it at once.
        /// </summary>
        [JsonConverter(typeof(IpAddressConverter))]
        public IPAddress McAddress { get => GenerateMCGAdress(); }

        [JsonIgnore]
        public List<IKvmExtender> PassiveExtenders { get => _passiveExtenders; private set => _passiveExtenders = value; }

        /// <summary>
        /// Leaves the group empty; ID defaults to 0, which maps to the start address itself.
        /// </summary>
        public MulticastGroup()
        {
        }

        /// <summary>
        /// Must run before any McAddress is read, because it sets both static limits from the
        /// current global settings and derives IdMax from them.
        /// </summary>
        public static void LoadMCGAddressLimits()
        {
            string mcgStart = GlobalSettings.Current.MultiCastGroupStartAddress;
            string mcgEnd = GlobalSettings.Current.MultiCastGroupEndAddress;

            // A null or empty setting falls back to the built-in default. A value that does not
            // parse leaves the previously loaded address untouched; at the first load the start
            // then falls back to the default too.
            if (mcgStart != null && mcgStart != string.Empty)
            {
                if (IPAddress.TryParse(mcgStart, out IPAddress mcgStartAdr))
                {
                    mcgStartAddress = mcgStartAdr;
                }
                else if (mcgStartAddress == null)
                {
                    mcgStartAddress = IPAddress.Parse(startAddress);
                }
            }
            else
            {
                mcgStartAddress = IPAddress.Parse(startAddress);
            }
            if (mcgEnd != null && mcgEnd != string.Empty)
            {
                if (IPAddress.TryParse(mcgEnd, out IPAddress mcgEndAdr))
                {
                    mcgEndAddress = mcgEndAdr;
                }
            }
            else
            {
                mcgEndAddress = IPAddress.Parse(endAddress);
            }

            IdMax = (int)IpAddressArithmetics.Subtract(mcgEndAddress, mcgStartAddress);
        }

        private IPAddress GenerateMCGAdress()
        {
            IPAddress result;
            result = IpAddressArithmetics.Add(mcgStartAddress, ID);

            if (IpAddressArithmetics.ToUInt32(mcgEndAddress) != 0)
            {
                if (GetNumberOfFreeMCGAddresses(result) > 5)
                {
                    CloseToEndaddress = false;
                }
                else
                {
                    CloseToEndaddress = true;
                }
            }
            return result;
        }

        public static uint GetNumberOfFreeMCGAddresses(IPAddress address)
        {
            return IpAddressArithmetics.Subtract(mcgEndAddress, address);
        }

        /// <summary>
        /// Builds a new list with the receivers first and the main last, so changing the list does
        /// not change the group.
        /// </summary>
        public List<IKvmExtender> GetExtenders()
        {
            var ret = new List<IKvmExtender>();
            ret.AddRange(_passiveExtenders);
            if (_mainExtender != null)
            {
                ret.Add(_mainExtender);
            }

            return ret;
        }

        /// <summary>
        /// An MXKvmLocalExtender main is returned whatever its IsRemote says; any other main is
        /// returned only when it is not remote, otherwise null.
        /// </summary>
        public IKvmExtender GetMainLocalExtender()
        {
            if (_mainExtender is MXKvmLocalExtender)
            {
                return _mainExtender;
            }
            if (_mainExtender != null && !_mainExtender.IsRemote)
            {
                return _mainExtender;
            }
            return null;
        }

        /// <summary>
        /// Both branches replace the main alike; the previous main is neither removed from the
        /// group nor has its links cleared here.
        /// </summary>
        internal void SetMainExtender(IKvmExtender kvmExtender)
        {
            if (_mainExtender != null)
            {
                _mainExtender = kvmExtender;
            }
            else
            {
                _mainExtender = kvmExtender;
            }
        }

        /// <summary>
        /// An extender already listed is ignored. Under an SCBasicKvmExtender main, or when the new
        /// unit is Flexline and the main is MC fiber, it gets TransmitEdid = false. Otherwise it
        /// becomes the reference, clearing all others, if its video height is below the current
        /// reference's, or if the main is MC fiber and no listed receiver is yet; a first receiver
        /// also becomes the reference. Example: with a 1080 reference, a new 720 receiver takes
        /// over, while a new 1200 receiver gets false.
        /// </summary>
        internal void AddPassivePartner(IKvmExtender kvmExtender)
        {
            lock (lockVariable)
            {
                if (!_passiveExtenders.Contains(kvmExtender))
                {
                    if (_mainExtender is SCBasicKvmExtender)
                    {
                        kvmExtender.TransmitEdid = false;
                    }
                    else if (((BaseKvmExtender)kvmExtender).IsFlexline && _mainExtender != null && ((BaseKvmExtender)_mainExtender).IsMCFiber)
                    {
                        kvmExtender.TransmitEdid = false;
                    }
                    else
                    {

                        // Evaluated before the new extender is added, so only receivers already
                        // listed count.
                        var hasFiberPartner = _passiveExtenders.Any(x => x.IsMCFiber);
                        if (_mainExtender != null)
                        {
                            // With no reference the height is compared against 0, so height alone
                            // never promotes a later receiver; only an empty list or the fiber
                            // rule does then.
                            if (kvmExtender.VideoHeight < (_ddcRefExt?.VideoHeight ?? 0)
                                || (((BaseKvmExtender)_mainExtender).IsMCFiber && !hasFiberPartner))
                            {
                                // Clears every receiver already listed, so that only the newcomer
                                // has TransmitEdid set.
                                for (int i = 0; i < _passiveExtenders.Count; i++)
                                {
                                    _passiveExtenders[i].TransmitEdid = false;
                                }
                                kvmExtender.TransmitEdid = true;
                                _ddcRefExt = kvmExtender;
                            }
                            else if (_passiveExtenders.Count == 0)
                            {
                                kvmExtender.TransmitEdid = true;
                                _ddcRefExt = kvmExtender;
                            }
                            else
                            {
                                kvmExtender.TransmitEdid = false;
                            }
                        }
                        else if (_passiveExtenders.Count == 0)
                        {
                            kvmExtender.TransmitEdid = true;
                            _ddcRefExt = kvmExtender;
                        }
                        else
                        {
                            kvmExtender.TransmitEdid = false;
                        }
                    }
                    _passiveExtenders.Add(kvmExtender);
                }
            }
        }

        /// <summary>
        /// Remote extenders join as receivers, while a local one replaces any main the group
        /// already had.
        /// </summary>
        public void AddExtender(IKvmExtender extender)
        {
            if (extender.IsRemote)
            {
                AddPassivePartner(extender);
            }
            else
            {
                SetMainExtender(extender);
            }
        }

        /// <summary>
        /// Also clears the video link of an extender that is neither receiver nor main, when that
        /// link points to this group.
        /// </summary>
        public void RemoveFromGroup(IKvmExtender kvmExtender)
        {
            lock (lockRemoveVariable)
            {
                if (_passiveExtenders.Contains(kvmExtender))
                {
                    _passiveExtenders.Remove(kvmExtender);
                    // The display data reference passes to the receiver left with the smallest
                    // video height, as AddPassivePartner chooses it, while the group has its
                    // sending unit; receivers that send this main no EDID are passed over.
                    if (kvmExtender == _ddcRefExt)
                    {
                        _ddcRefExt = _mainExtender == null || _mainExtender is SCBasicKvmExtender ? null : _passiveExtenders
                            .Where(x => !(((BaseKvmExtender)x).IsFlexline && _mainExtender.IsMCFiber))
                            .OrderBy(x => x.VideoHeight).FirstOrDefault();
                        if (_ddcRefExt != null)
                        {
                            _ddcRefExt.TransmitEdid = true;
                        }
                    }
                }
                else if (kvmExtender == _mainExtender)
                {
                    // The EDID reference is left unchanged; without a main, HasToBeDeleted now
                    // returns true.
                    _mainExtender = null;
                }

                // Only the extender's link to this group is cleared: the video link when this
                // group is its video group; the other links are cleared by the callers.
                if (kvmExtender.MulticastGroup == this)
                {
                    kvmExtender.MulticastGroup = null;
                }
            }
        }

        /// <summary>
        /// Returns the 32-bit address widened to ulong; reading McAddress here also refreshes
        /// CloseToEndaddress.
        /// </summary>
        public ulong GetAddress()
        {
            return IpAddressArithmetics.ToUInt32(McAddress);
        }

        public bool IsMainExtender(IKvmExtender kvmExtender)
        {
            return kvmExtender == _mainExtender;
        }

        /// <summary>
        /// A group is due for deletion as soon as it has no main, however many receivers remain.
        /// </summary>
        public bool HasToBeDeleted()
        {
            if (_mainExtender == null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Does nothing when the group has no main, and then leaves its receivers in place. The
        /// local copy is needed because RemoveFromGroup(_mainExtender) sets the field to null
        /// before the receivers are handled.
        /// </summary>
        internal void DeleteAndCleanUpGroup(bool resetLastPartner, MultiCastGroupTypes mctype)
        {
            IKvmExtender mainExtender = _mainExtender;
            if (_mainExtender != null)
            {
                //Multicast-ID auf 0 setzen
                KvmProtocol.Send(_mainExtender.ExtenderID, _mainExtender.CommandFactory.MakeSetRequestDestinationCommand(0, DestinationChannel.ALL_WITHOUT_PREVIEW), UDPPort.CPU);

                // The stored group ID is cleared after destination 0 is sent on the CPU port, and
                // each receiver below gets the same pair.
                _mainExtender.Register_MulticastGroupID = 0;

                var baseExtender = _mainExtender as BaseKvmExtender;

                // Only the link matching mctype is cleared. UVideo1 applies only to an MC fiber
                // main, which is then cast to MCKvmExtender; receivers have no UVideo1 case, so
                // their links of that type are not cleared.
                switch (mctype)
                {
                    case MultiCastGroupTypes.Video:
                        _mainExtender.MulticastGroup = null;
                        break;
                    case MultiCastGroupTypes.Video1:
                        if (baseExtender != null)
                        {
                            baseExtender.MulticastGroupVideo1 = null;
                        }
                        break;
                    case MultiCastGroupTypes.Audio:
                        if (baseExtender != null)
                        {
                            baseExtender.MulticastGroupAudio = null;
                        }
                        break;
                    case MultiCastGroupTypes.UVideo1:
                        if (baseExtender != null && baseExtender.IsMCFiber)
                        {
                            ((MCKvmExtender)baseExtender).MulticastGroupUncompVideo1 = null;
                        }
                        break;
                }

                if (resetLastPartner)
                {
                    _mainExtender.LastExtenderConnection = null;
                }
                // The main goes before any receiver, so _mainExtender is already null when
                // receivers are removed, and RemoveFromGroup then sets the EDID reference to null
                // instead of passing it on.
                RemoveFromGroup(_mainExtender);
            }

            if (mainExtender != null)
            {
                // Walks backwards because RemoveFromGroup takes each receiver out of
                // _passiveExtenders; with three receivers it visits indices 2, 1 and 0 and skips
                // none.
                for (int i = _passiveExtenders.Count - 1; i >= 0; i--)
                {
                    var ext = _passiveExtenders[i];
                    KvmProtocol.Send(ext.ExtenderID, ext.CommandFactory.MakeSetRequestDestinationCommand(0, DestinationChannel.ALL_WITHOUT_PREVIEW), UDPPort.CPU);

                    var baseExtender = ext as BaseKvmExtender;

                    switch (mctype)
                    {
                        case MultiCastGroupTypes.Video:
                            ext.MulticastGroup = null;
                            break;
                        case MultiCastGroupTypes.Video1:
                            if (baseExtender != null)
                            {
                                baseExtender.MulticastGroupVideo1 = null;
                            }
                            break;
                        case MultiCastGroupTypes.Audio:
                            if (baseExtender != null)
                            {
                                baseExtender.MulticastGroupAudio = null;
                            }
                            break;
                    }

                    ext.Register_MulticastGroupID = 0;
                    RemoveFromGroup(ext);
                    // Status is requested only after the receiver is out of the group and its
                    // group ID is 0.
                    ext.RequestStatus();

                    if (resetLastPartner)
                    {
                        ext.LastExtenderConnection = null;
                    }
                }
            }
        }
    }
}
