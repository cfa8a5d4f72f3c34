using KVM.Protocol.Classes.Extender;
using KVM.Protocol.Classes.Features;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace KVM.Protocol.Classes
{
    public class MgsConfig
    {
        #region "Fields"

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Guards CalculateMultiheadVirtualMonitorSizes; each early return has to release it.
        /// </summary>
        private Mutex mutMgs = new Mutex();
        #endregion
        public MgsConfig(Guid id, string name, uint mgsMulticastAddress)
        {
            ConfiguredVirtualMonitors = new List<VirtualMonitor>();

            this.Name = name;
            this.ID = id;
            // Zero means no multicast address was ever assigned. A new one is also made when
            // another group already uses the address or it is outside the service's range.
            if (mgsMulticastAddress == 0 ||                           //zero indecates no mcAddress ever assigned and a new one should be created
                MgsMulticastService.CheckIfGroupAlreadyExists(mgsMulticastAddress, id) ||  //create a new address when another group already occupies the address
                MgsMulticastService.AddressOutOfRange(mgsMulticastAddress))             //MgsMuticast Service defines the allowed address range of multicast addresses. When a address is outside of this range a new address needs to be generated
            {
                this.MgsMulticastAddress = MgsMulticastService.CreateNewMgsMulticastAddress();
            }
            else
            {
                this.MgsMulticastAddress = mgsMulticastAddress;
            }

        }

        /// <summary>
        /// Leaves MgsMulticastAddress at 0 without taking a new address; deserialization fills in
        /// the values.
        /// </summary>
        public MgsConfig()
        {
            ConfiguredVirtualMonitors = new List<VirtualMonitor>();
            Name = string.Empty;
            ID = Guid.Empty;
            MgsMulticastAddress = 0;
        }
        public MgsConfig(string name)
            : this(Guid.NewGuid(), name, 0)
        { }

        public string Name { get; set; }

        public Guid ID { get; set; }

        public uint MgsMulticastAddress { get; set; }

        public List<VirtualMonitor> ConfiguredVirtualMonitors { get; set; }

        public IEnumerable<IMouseGlideNSwitchExtender> GetUsbMasterExtenders()
        {
            // An extender that backs several monitors with USB is listed only once.
            return this.ConfiguredVirtualMonitors.Where(v => v.HasUsb).Select(v => v.Extender).Distinct().ToList();
        }

        /// <summary>
        /// Recalculate the size of the virtual monitors
        /// </summary>
        /// <param name="extenderID">extenderID byte array of the extender to configure</param>
        /// <param name="_mgsStartIndex">Index of virtual monitor to configure</param>
        /// <returns>false if multihead group needs more virtual monitors as configured</returns>
        public bool CalculateMultiheadVirtualMonitorSizes(ulong extenderID, byte _mgsStartIndex)
        {

            this.mutMgs.WaitOne();
            try
            {
            MultiheadGroup mhg = null;
            //check if the extender is a multihead device
            BaseKvmExtender kvmExt = KvmProtocol.ExtenderManager.AssociatedExtenders.FirstOrDefault(x => x.ExtenderID.Value == extenderID);
            if (kvmExt != null)
            {
                mhg = kvmExt.MultiheadGroup;
            }

            if (mhg != null && kvmExt.IsMultiheadMaster)
            {

                List<IKvmExtender> exts = mhg.Extenders;
                //check amount of configured virtual monitors
                if (ConfiguredVirtualMonitors.Count - _mgsStartIndex < mhg.ExtenderCount)
                {
                    this.mutMgs.ReleaseMutex();
                    return false;
                }
                //update monitor size
                for (int i = 0; i < exts.Count; i++)
                {

                    VirtualMonitor element1 = ConfiguredVirtualMonitors.FirstOrDefault(v => v.id == _mgsStartIndex + i);
                    // A reported size of 0 means unknown, and 1920x1080 is used instead.
                    element1.H = (ushort)(exts[i].VideoHeight == 0 ? 1080 : exts[i].VideoHeight);
                    element1.W = (ushort)(exts[i].VideoWidth == 0 ? 1920 : exts[i].VideoWidth);
                }

                //update monitor position
                for (int i = 0; i < exts.Count; i++)
                {

                    VirtualMonitor element1 = ConfiguredVirtualMonitors.FirstOrDefault(v => v.id == _mgsStartIndex + i);
                    // The master monitor spans the group. It grows by each active member that
                    // shares its Y (side by side, adding width) or its X (stacked, adding height).
                    // Two 1920-wide monitors in a row give the master W of 3840.
                    if (i == 0)//master monitor
                    {
                        for (int x = 1; x < exts.Count; x++)
                        {

                            VirtualMonitor element2 = ConfiguredVirtualMonitors.FirstOrDefault(v => v.id == _mgsStartIndex + x);

                            if (element1.Y == element2.Y && exts[x].Active)
                            {
                                // The ushort sum can overflow and wrap with large or many
                                // monitors.
                                element1.W += (ushort)(exts[x].VideoWidth == 0 ? 1920 : exts[x].VideoWidth);
                            }
                            if (element1.X == element2.X && exts[x].Active)
                            {
                                element1.H += (ushort)(exts[x].VideoHeight == 0 ? 1080 : exts[x].VideoHeight);
                            }
                        }
                    }
                    else
                    {
                        element1.active = 1;
                        element1.H = (ushort)(element1.Extender.VideoHeight == 0 ? 1080 : element1.Extender.VideoHeight);
                        element1.W = (ushort)(element1.Extender.VideoWidth == 0 ? 1920 : element1.Extender.VideoWidth);
                    }
                }
            }
            else
            {
                // Not a multihead master: the monitor takes just its own extender's size, and
                // FirstOrDefault returning null for a missing ID would throw.
                VirtualMonitor element1 = ConfiguredVirtualMonitors.FirstOrDefault(v => v.id == _mgsStartIndex);
                element1.H = (ushort)(element1.Extender.VideoHeight == 0 ? 1080 : element1.Extender.VideoHeight);
                element1.W = (ushort)(element1.Extender.VideoWidth == 0 ? 1920 : element1.Extender.VideoWidth);
                element1.active = 1;
            }

            this.mutMgs.ReleaseMutex();
            return true;
            }
            catch
            {
                this.mutMgs.ReleaseMutex();
                throw;
            }
        }
        /// <summary>
        /// Get virtual monitor object with given extender
        /// </summary>
        /// <param name="extender"></param>
        /// <returns></returns>
        public VirtualMonitor GetVMonByExtender(IMouseGlideNSwitchExtender extender)
        {
            return this.ConfiguredVirtualMonitors.FirstOrDefault(vm => vm.Extender == extender);
        }
    }
}
