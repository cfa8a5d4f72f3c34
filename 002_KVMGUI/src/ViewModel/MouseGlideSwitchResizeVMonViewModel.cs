/*
 * Holds editable width, height, USB, red-frame and mouse-speed values for a glide-and-switch
 * extender, seeded by the constructor. Each editable setter stores its value and sets Changed. The
 * two USB flags are fixed when the object is built.
 */
using KVM.GUI.Localization;

namespace KVM.GUI.ViewModel
{
    internal class MouseGlideSwitchResizeVMonViewModel : ChangeTrackingBaseViewModel
    {
        private int _width;
        private int _height;
        private bool _hasusb;
        private bool _usbvisible;
        private bool _usbalreadyused;
        private bool _redFrame;
        private uint _mouseSpeed;

        public override string VmName
        {
            get { return Strings.MGSExtConfig; }
        }

        public MouseGlideSwitchResizeVMonViewModel(int width, int height, bool allowUSB, bool hasUsb, bool redFrame, uint mouseSpeed)
        {
            // Assigning through the setters means Changed is already set to true by the time
            // construction ends.
            Width = width;
            Height = height;
            HasUsb = hasUsb;
            USBVisible = allowUSB;
            // USBAlreadyUsed is the inverse of allowUSB. Both setters are private and called only
            // here, so USBAlreadyUsed always equals !USBVisible.
            USBAlreadyUsed = !allowUSB;
            RedFrame = redFrame;
            MouseSpeed = mouseSpeed;
        }

        public int Width
        {
            get
            {
                return _width;
            }
            set
            {
                Set(ref _width, value, false, "Width");
                // Changed is set on every assignment, even when the new value equals the old one.
                Changed = true;
            }
        }

        public int Height
        {
            get
            {
                return _height;
            }
            set
            {
                Set(ref _height, value, false, "Height");
                Changed = true;
            }
        }

        public bool HasUsb
        {
            get
            {
                return _hasusb;
            }
            set
            {
                Set(ref _hasusb, value, false, "HasUsb");
                Changed = true;
            }
        }

        public bool RedFrame
        {
            get
            {
                return _redFrame;
            }
            set
            {
                Set(ref _redFrame, value, false, "RedFrame");
                Changed = true;
            }
        }

        public uint MouseSpeed
        {
            get
            {
                return _mouseSpeed;
            }
            set
            {
                Set(ref _mouseSpeed, value, false, "MouseSpeed");
                Changed = true;
            }
        }

        public bool USBVisible
        {
            get
            {
                return _usbvisible;
            }
            private set
            {
                // Unlike the editable properties, these setters leave Changed alone.
                Set(ref _usbvisible, value, false, "USBVisible");
            }
        }

        public bool USBAlreadyUsed
        {
            get
            {
                return _usbalreadyused;
            }
            private set
            {
                Set(ref _usbalreadyused, value, false, "USBAlreadyUsed");
            }
        }
    }
}
