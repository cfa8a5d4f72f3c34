/*
 * A read-only set of six flags saying whether the video, video1, USB HID, USB2, audio and serial
 * channels are allowed.
 */
namespace KVM.Protocol.PermissionSystem
{
    public class ExtenderChannelPermission
    {
        bool _video, _video1, _usbHID, _usb2, _audio, _serial;

        public bool IsVideoAllowed { get { return _video; } }
        public bool IsVideo1Allowed { get { return _video1; } }
        public bool IsUSBHIDAllowed { get { return _usbHID; } }
        public bool IsUSB2Allowed { get { return _usb2; } }
        public bool IsAudioAllowed { get { return _audio; } }
        public bool IsSerialAllowed { get { return _serial; } }

        /// <summary>
        /// Being private, it can only be called inside this class; any flag not passed defaults to
        /// false.
        /// </summary>
        private ExtenderChannelPermission(bool video = false, bool video1 = false, bool usbHid = false, bool usb2 = false, bool audio = false, bool serial = false)
        {
            _video = video;
            _video1 = video1;
            _usbHID = usbHid;
            _usb2 = usb2;
            _audio = audio;
            _serial = serial;
        }
    }
}
