using System.Collections.Generic;
using System.Linq;
using KVM.Protocol;
using KVM.Protocol.Classes.Features;

namespace KVM.GUI.ViewModel
{
    /// <summary>
    /// The rectangle of one extender in a mouse glide and switch layout. An extender with several
    /// virtual monitors (the parts of a multiview) is one rectangle around them; moving or sizing
    /// it moves and sizes its monitors with it.
    /// </summary>
    internal class VirtualMonitorViewModel : KvmViewModelBase
    {
        /// <summary>
        /// Size of a new monitor whose extender reports no video yet.
        /// </summary>
        private const int C_DEFAULT_WIDTH = 1920;
        private const int C_DEFAULT_HEIGHT = 1080;

        private readonly List<VirtualMonitor> _monitors = new List<VirtualMonitor>();
        private RectangleViewModel _rect;
        private bool _hasUsb;
        private bool _showRedFrame;
        private uint _mouseSpeed;

        public override string VmName
        {
            get { return "VirtualMonitor"; }
        }

        /// <summary>
        /// A monitor of a saved configuration.
        /// </summary>
        public VirtualMonitorViewModel(VirtualMonitor virtualMonitor)
        {
            Extender = virtualMonitor.Extender;
            _monitors.Add(virtualMonitor);
            _rect = new RectangleViewModel(new CoordinateViewModel(virtualMonitor.X, virtualMonitor.Y), virtualMonitor.W, virtualMonitor.H);
            _hasUsb = virtualMonitor.HasUsb;
            _showRedFrame = virtualMonitor.ShowRedFrame;
            _mouseSpeed = virtualMonitor.MouseSpeed;
        }

        /// <summary>
        /// A new monitor for the extender at 0, 0, the size of the extender's video.
        /// </summary>
        public VirtualMonitorViewModel(IMouseGlideNSwitchExtender extender)
            : this(new VirtualMonitor(extender)
            {
                W = (ushort)(extender.VideoWidth == 0 ? C_DEFAULT_WIDTH : extender.VideoWidth),
                H = (ushort)(extender.VideoHeight == 0 ? C_DEFAULT_HEIGHT : extender.VideoHeight),
                MouseSpeed = extender.MouseSpeed
            })
        {
            _showRedFrame = true;
        }

        public IMouseGlideNSwitchExtender Extender { get; private set; }

        public RectangleViewModel Rect
        {
            get { return _rect; }
            set { Set(ref _rect, value); }
        }

        public bool HasUsb
        {
            get { return _hasUsb; }
            set { Set(ref _hasUsb, value); }
        }

        public bool ShowRedFrame
        {
            get { return _showRedFrame; }
            set { Set(ref _showRedFrame, value); }
        }

        public uint MouseSpeed
        {
            get { return _mouseSpeed; }
            set { Set(ref _mouseSpeed, value); }
        }

        /// <summary>
        /// A multiview splits its picture in halves, so its size stays even.
        /// </summary>
        public bool Is4K
        {
            get { return Extender is IMultiviewExtender && Extender.IsMultiviewEnabled; }
        }

        /// <summary>
        /// Adds a further monitor of the same extender; the rectangle grows around it.
        /// </summary>
        public void AddMonitor(VirtualMonitor virtualMonitor)
        {
            _monitors.Add(virtualMonitor);
            RectangleViewModel.Edges edges = Rect.GetEdges();
            int left = System.Math.Min(edges.Left, virtualMonitor.X);
            int top = System.Math.Min(edges.Top, virtualMonitor.Y);
            int right = System.Math.Max(edges.Right, virtualMonitor.X + virtualMonitor.W);
            int bottom = System.Math.Max(edges.Bottom, virtualMonitor.Y + virtualMonitor.H);
            Rect = new RectangleViewModel(new CoordinateViewModel(left, top), right - left, bottom - top);
        }

        /// <summary>
        /// The monitors as placed now: each keeps its share of the rectangle (one monitor fills
        /// it), with the USB, mouse speed and extender of this view model.
        /// </summary>
        public IList<VirtualMonitor> GetVirtualMonitorsFromViewModel()
        {
            int left = _monitors.Min(m => (int)m.X);
            int top = _monitors.Min(m => (int)m.Y);
            int width = System.Math.Max(1, _monitors.Max(m => m.X + m.W) - left);
            int height = System.Math.Max(1, _monitors.Max(m => m.Y + m.H) - top);
            var result = new List<VirtualMonitor>();
            foreach (VirtualMonitor monitor in _monitors)
            {
                result.Add(new VirtualMonitor(Extender, HasUsb, monitor.ExtenderType)
                {
                    id = monitor.id,
                    active = 1,
                    X = (ushort)(Rect.Coord.X + (monitor.X - left) * Rect.Width / width),
                    Y = (ushort)(Rect.Coord.Y + (monitor.Y - top) * Rect.Height / height),
                    W = (ushort)(monitor.W * Rect.Width / width),
                    H = (ushort)(monitor.H * Rect.Height / height),
                    MouseSpeed = MouseSpeed,
                    monitor_mac = KvmProtocol.GetAddressfromID(Extender.ExtenderID),
                    usb_dst_ip = monitor.usb_dst_ip,
                    SplitheadMemberCount = monitor.SplitheadMemberCount,
                    SplitheadIndex = monitor.SplitheadIndex,
                    SplitheadLayout = monitor.SplitheadLayout
                });
            }
            return result;
        }
    }
}
