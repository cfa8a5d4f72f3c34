using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using KVM.Protocol.Interfaces.Update;
using KVM.Protocol.Preview;
using KVM.Protocol.Update;
using Newtonsoft.Json;

namespace KVM.Protocol.Classes.Extender
{
    /// <summary>
    /// Firmware updates (the legacy MVX/MX updater, the local update of UVX, MC, SC and FlexLine,
    /// copy application to factory) and the preview image.
    /// </summary>
    public abstract partial class BaseKvmExtender : IKvmUpdateProvider
    {
        #region Update

        private BackgroundWorker _updateWorker;
        private bool _isUpdating;
        private int _updateStatus;
        private string _updateInfoMessage;

        /// <summary>
        /// True while an update worker runs a phase on this extender.
        /// </summary>
        [XmlIgnore]
        public bool IsUpdating
        {
            get => _isUpdating;
            private set => SetProperty(ref _isUpdating, value);
        }

        /// <summary>
        /// Progress of the running update, 0 to 100.
        /// </summary>
        [XmlIgnore]
        public int UpdateStatus
        {
            get => _updateStatus;
            private set => SetProperty(ref _updateStatus, value);
        }

        [XmlIgnore]
        public string UpdateInfoMessage
        {
            get => _updateInfoMessage;
            set => SetProperty(ref _updateInfoMessage, value);
        }

        /// <summary>
        /// The update image class of the extender's family; null where the family has none.
        /// </summary>
        public virtual BaseKvmUpdate CreateKvmUpdate()
        {
            return null;
        }

        public virtual BaseKvmUpdate CreateKvmUpdate(string filename)
        {
            return null;
        }

        /// <summary>
        /// Transfers the image with the legacy updater; ExecuteUpdate installs it later.
        /// </summary>
        public void SendUpdate(KvmUpdate update, bool noCheck = false)
        {
            if (update == null)
            {
                return;
            }
            var updater = new KvmUpdater(this, update);
            StartWorker(updater, () => updater.SendUpdate());
        }

        /// <summary>
        /// Installs the image the legacy updater transferred.
        /// </summary>
        public void ExecuteUpdate()
        {
            if (_updateWorker is KvmUpdater updater)
            {
                updater.ExecuteUpdate();
                updater.Finish();
            }
        }

        public bool SendAndExecuteUpdate(KvmUpdate update, bool noCheck = false)
        {
            if (update == null)
            {
                return false;
            }
            var updater = new KvmUpdater(this, update);
            StartWorker(updater, () =>
            {
                updater.SendUpdate();
                updater.ExecuteUpdate();
                updater.Finish();
            });
            return true;
        }

        /// <summary>
        /// Updates the extender over the control protocol. The image is opened again with the
        /// family's update class; false when the given image does not fit the extender.
        /// </summary>
        public bool StartLocalUpdate(BaseKvmUpdate update, bool noCheck)
        {
            BaseKvmUpdate own = update == null ? null : CreateKvmUpdate(update.File);
            if (own == null || !update.GetType().IsInstanceOfType(own))
            {
                return false;
            }
            var updater = new KvmLocalUpdater(this, own);
            updater.Start();
            StartWorker(updater, null);
            return true;
        }

        /// <summary>
        /// Runs a local update of the given kind: 0 send the data, 1 copy it into place, 2 both.
        /// </summary>
        internal bool StartLocalUpdate(BaseKvmUpdate update, int mode)
        {
            if (update == null || mode < 0 || mode > 2)
            {
                return false;
            }
            var updater = new KvmLocalUpdater(this, update);
            switch (mode)
            {
                case 0:
                    updater.StartSendData();
                    break;
                case 1:
                    updater.StartCopy();
                    break;
                default:
                    updater.StartSendAndUpdate();
                    break;
            }
            StartWorker(updater, null);
            return true;
        }

        /// <summary>
        /// Copies the extender's application image into its factory slot.
        /// </summary>
        public void StartApp2Fact()
        {
            var worker = new KvmApp2FactWorker(this);
            StartWorker(worker, null);
        }

        private void StartWorker(BackgroundWorker worker, Action afterStart)
        {
            _updateWorker = worker;
            worker.ProgressChanged += (s, e) => UpdateStatus = e.ProgressPercentage;
            worker.RunWorkerCompleted += (s, e) =>
            {
                if (_updateWorker == s)
                {
                    _updateWorker = null;
                }
                IsUpdating = false;
            };
            worker.RunWorkerAsync();
            afterStart?.Invoke();
        }

        public bool CanCancelUpdateProcess()
        {
            if (_updateWorker is KvmUpdater updater)
            {
                return updater.CanBeCancelled();
            }
            return _updateWorker != null && _updateWorker.IsBusy && _updateWorker.WorkerSupportsCancellation;
        }

        public bool CancelUpdateProcess()
        {
            if (!CanCancelUpdateProcess())
            {
                return false;
            }
            _updateWorker.CancelAsync();
            // A legacy updater waiting for its next step only sees the cancel once it wakes.
            (_updateWorker as KvmUpdater)?.Finish();
            return true;
        }

        internal void OnDoUpdateStarted()
        {
            Logger.Info("Update of " + Name + " started");
            IsUpdating = true;
        }

        internal void OnUpdateCancelled()
        {
            Logger.Info("Update of " + Name + " cancelled");
            UpdateInfoMessage = "Update cancelled";
            IsUpdating = false;
        }

        internal void OnUpdateError(BaseKvmUpdaterWorker.UpdateState state, int lastValidState = 0)
        {
            Logger.Error("Update of " + Name + " failed in " + state + " (" + lastValidState + ")");
            UpdateInfoMessage = "Update failed: " + state;
            IsUpdating = false;
        }

        internal void OnUpdateFinished()
        {
            Logger.Info("Update of " + Name + " finished");
            UpdateInfoMessage = "Update finished";
            IsUpdating = false;
        }

        #endregion

        #region Preview

        private CancellationTokenSource _previewCancellation;

        public event EventHandler<PreviewImageContentChangedEventArgs> PreviewImageContentChanged;

        [XmlIgnore]
        [JsonIgnore]
        public KvmPreviewImage PreviewImage { get; set; }

        [XmlIgnore]
        public uint PreviewWidth { get; set; } = KvmPreviewImage.C_DefaultWidth;

        [XmlIgnore]
        public uint PreviewHeight { get; set; } = KvmPreviewImage.C_DefaultHeight;

        [XmlIgnore]
        public bool IsPreviewRequestRunning => PreviewImage?.IsRequestRunning ?? false;

        /// <summary>
        /// Requests a preview image of PreviewWidth x PreviewHeight in the background (MX extenders
        /// send it in YUV, the others in RGB); PreviewImageContentChanged tells when it is complete.
        /// </summary>
        public void GetPreview()
        {
            if (IsPreviewRequestRunning)
            {
                return;
            }
            if (PreviewImage == null || PreviewImage.BitmapWidth != PreviewWidth || PreviewImage.BitmapHeight != PreviewHeight)
            {
                PreviewImage = new KvmPreviewImage(PreviewWidth, PreviewHeight, IsMx ? ColorEncoding.YUV : ColorEncoding.RGB, ExtenderID, CommandFactory);
            }
            _previewCancellation = new CancellationTokenSource();
            CancellationToken token = _previewCancellation.Token;
            KvmPreviewImage image = PreviewImage;
            // The request waits for the rows on a thread of its own, not on one of the pool's,
            // which the pixel packets come in on.
            Task.Factory.StartNew(() =>
            {
                if (image.RequestImage(PreviewHeight, token) == KvmPreviewImage.PreviewRequestReturnValue.Success)
                {
                    PreviewImageContentChanged?.Invoke(this, new PreviewImageContentChangedEventArgs(image));
                }
            }, TaskCreationOptions.LongRunning);
        }

        public bool CancelGetPreview()
        {
            if (_previewCancellation == null || !IsPreviewRequestRunning)
            {
                return false;
            }
            _previewCancellation.Cancel();
            return true;
        }

        /// <summary>
        /// One packet of preview pixels.
        /// </summary>
        public void OnPreviewImageContentReceived(byte packetNumber, List<byte> packetPayload)
        {
            KvmPreviewImage image = PreviewImage;
            if (image == null)
            {
                return;
            }
            image.AppendBytestream(packetPayload);
            image.LastPacketNumber = packetNumber;
        }

        #endregion
    }
}
