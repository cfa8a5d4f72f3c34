/*
 * Event data that carries a reference to the preview image whose content changed; the image is
 * passed on, not copied.
 */
using System;

namespace KVM.Protocol.Preview
{
    public class PreviewImageContentChangedEventArgs : EventArgs
    {
        private KvmPreviewImage _newImageContent;

        public PreviewImageContentChangedEventArgs(KvmPreviewImage previewImage)
        {
            _newImageContent = previewImage;
        }

        /// <summary>
        /// Preview image whose content changed.
        /// </summary>
        public KvmPreviewImage NewImageContent
        {
            get
            {
                return _newImageContent;
            }
        }
    }
}
