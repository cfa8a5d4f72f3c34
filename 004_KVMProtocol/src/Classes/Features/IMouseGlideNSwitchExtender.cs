/*
 * Adds Mouse Glide and Switch members to IKvmExtender: mouse speed, USB HID mode, and reading or
 * sending the MGS setup of the extender and its virtual monitors.
 */
using KVM.Protocol.Classes.Extender;

namespace KVM.Protocol.Classes.Features
{
    public interface IMouseGlideNSwitchExtender : IKvmExtender
    {
        uint MouseSpeed { get; set; }
        bool UsbHidMode { get; set; }

        void SetMgsDependantExtenderSettings(uint mouseSpeed, bool showRedFrame);
        /// <summary>
        /// The flag defaults to false.
        /// </summary>
        void StartReadMgsSetupFromExtender(bool restartAtIndex0WhenRunning = false);
        void SendMgsConfigurationToExtender(MgsConfig conf, bool ensureUsbHidModeForLocals);
        /// <summary>
        /// Returns a bool; save defaults to true.
        /// </summary>
        bool SendMgsSetupForVirtualMonitor(uint index, VirtualMonitor vmon, bool save = true);
        void CheckLocalExtenderUsbHidMode();
    }
}
