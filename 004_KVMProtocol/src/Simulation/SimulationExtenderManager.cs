using System;
using System.Linq;
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.Classes.Extender.Simulation;

namespace KVM.Protocol.Simulation
{
    /// <summary>
    /// An extender manager for simulation extenders: virtual locals that borrow a free physical
    /// local at connect time and send everything through it.
    /// </summary>
    public class SimulationExtenderManager : KvmExtenderManager
    {
        private readonly Random _random = new Random();

        /// <summary>
        /// A random physical local extender that is active and not borrowed by another simulation
        /// extender, or null when there is none.
        /// </summary>
        public BaseKvmExtender GetRandomPhysicalLocalKvmExtender(BaseSimulationExtender simulationExtender, IKvmExtender partner)
        {
            var free = AssociatedExtenders
                .Where(x => !(x is BaseSimulationExtender) && x.Active && !x.IsRemote
                    && (x.CurrentSimulationExtender == null || x.CurrentSimulationExtender == simulationExtender))
                .ToList();
            if (free.Count == 0)
            {
                return null;
            }
            lock (_random)
            {
                return free[_random.Next(free.Count)];
            }
        }
    }
}
