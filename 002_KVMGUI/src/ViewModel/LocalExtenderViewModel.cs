using System.Threading;
using KVM.Protocol;
using KVM.Protocol.Classes.Extender;

namespace KVM.GUI.ViewModel
{
    /// <summary>
    /// A local (PC side) extender; its tile can show the PC's picture and keep it fresh.
    /// </summary>
    internal class LocalExtenderViewModel : ExtenderViewModelBase
    {
        /// <summary>
        /// How often the preview is asked for again while it refreshes itself, in milliseconds.
        /// </summary>
        private const int C_PREVIEW_REFRESH_INTERVAL = 1000;

        private Timer _previewTimer;

        /// <summary>
        /// With Grid preview on, the new tile refreshes its preview from the start.
        /// </summary>
        public LocalExtenderViewModel(BaseKvmExtender extender) : base(extender)
        {
            AutoRefreshPreviewImage = GlobalSettings.Current.EnableGridPreview;
        }

        /// <summary>
        /// While set, the preview of an active extender is asked for again every second (a
        /// request still running is not repeated).
        /// </summary>
        public bool AutoRefreshPreviewImage
        {
            get { return _previewTimer != null; }
            set
            {
                if (value == AutoRefreshPreviewImage)
                    return;
                if (value)
                {
                    _previewTimer = new Timer(_ =>
                    {
                        if (BaseKvmExtender.Active)
                            BaseKvmExtender.GetPreview();
                    }, null, 0, C_PREVIEW_REFRESH_INTERVAL);
                }
                else
                {
                    _previewTimer.Dispose();
                    _previewTimer = null;
                }
                RaisePropertyChanged(nameof(AutoRefreshPreviewImage));
            }
        }
    }
}
