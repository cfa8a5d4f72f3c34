using log4net;
using System.Reflection;
using KVM.Protocol.Classes.Extender;
using System.Collections.Generic;

namespace KVM.Protocol.Processors
{
    /// <summary>
    /// Disconnects extenders that keep resending packets, keeping the last time seen for each
    /// sender.
    /// </summary>
    internal class FloodSenderHandler
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        IExtenderService extenderManager;

        const int FLOOD_THRESHOLD_TIME_MS = 20;
        const int DISCONNECT_TIMEOUT_MS = 1000;
        Dictionary<ulong, int> _rogueTimers = new Dictionary<ulong, int>();
        Dictionary<ulong, int> _disconnectTimers = new Dictionary<ulong, int>();

        public FloodSenderHandler(IExtenderService extenderManager)
        {
            this.extenderManager = extenderManager;
        }

        /// <summary>
        /// Misbehaving clients repeat each packet many times in a very short timespan.
        /// When a repeated packet arrives within the flood threshold, the extender is disconnected,
        /// at most once per disconnect timeout.
        /// </summary>
        public void Handle(ulong sender)
        {
            _logger.Warn($"Flood :: Received flooded packet... ({sender:X8})");

            int lastTimestamp, lastDisconnect;
            // TickCount wraps around about every 24.9 days. The subtractions still give the right
            // result across the wrap, because the int differences wrap too.
            int now = System.Environment.TickCount;

            if (_rogueTimers.TryGetValue(sender, out lastTimestamp))
            {
                _logger.Warn($"Flood :: now->{now}, time->{lastTimestamp}");

                // A repeat within 20 ms counts as a flood. For example, packets at 1000 and 1015
                // ms count, but packets at 1000 and 1025 ms do not.
                if (now - lastTimestamp <= FLOOD_THRESHOLD_TIME_MS)
                {
                    if (!_disconnectTimers.TryGetValue(sender, out lastDisconnect) || now - lastDisconnect > DISCONNECT_TIMEOUT_MS)
                    {
                        _logger.Warn($"Flood :: Disconnecting...");

                        var ext = extenderManager.GetAssociatedExtender(sender);
                        if (ext != null)
                            ext.SelfDisconnect(true);

                        // Only a disconnect starts the timeout, so a flood that goes on is
                        // disconnected again once a second has passed.
                        _disconnectTimers[sender] = now;
                    }
                }
            }
            // Updated on every call, so a sender's first packet is only recorded and never counts
            // as a flood.
            _rogueTimers[sender] = now;
        }
    }
}
