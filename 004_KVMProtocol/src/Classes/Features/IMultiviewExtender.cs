/*
 * Adds multiview to the MGS extender: a list of MvMonitor entries, the current and fullscreen
 * monitor ids, and a lock object to hold while the multiview configuration is set.
 */
using System.Collections.Generic;
using KVM.Protocol.Classes.Extender;

namespace KVM.Protocol.Classes.Features
{
    public interface IMultiviewExtender : IMouseGlideNSwitchExtender
    {
        List<MvMonitor> MvMonitors { get; set; }
        byte CurrentMvMonitorId { get; set; }
        /// <summary>
        /// Nullable, so it can hold no fullscreen id at all.
        /// </summary>
        byte? MvFullscreenId { get; set; }

        /// <summary>
        /// <see cref="object"/> used for locking definitions when setting the multiview configuration
        /// </summary>
        object MultiviewMonitorLock { get; }

        /// <summary>
        /// The two overloads pick the monitor either by byte id or by the connected extender.
        /// </summary>
        void DisconnectMvMonitor(bool resetLastPartnerExtender, byte id, bool saveToExtender);
        void DisconnectMvMonitor(bool resetLastPartnerExtender, IKvmExtender extender, bool saveToExtender);
        void DisconnectAllMvMonitors(bool resetLastPartnerExtender);
        void SendCompleteMGSConfigurationForMultiview();

        /// <summary>
        /// Both filters are optional and default to null.
        /// </summary>
        MvMonitor GetMultiviewMonitor(byte? monitorId = null, ExtenderId? partnerAddress = null);
    }
}
