/*
 * Builds a preview image of an extender's video by requesting it in blocks of rows and writing the
 * pixel packets that arrive into an RGB byte buffer. RequestImage runs on one thread: it resets
 * the write cursor, takes a new request number, sends a request for a block of rows, then polls
 * until AppendBytestream has moved the current row past that block. AppendBytestream is called
 * once per received packet. The two methods share the row/column cursor, the deadline and the
 * pixel buffer; the pixel writes and the copy made by GetImageBuffer are serialised by threadLock.
 * Packets are only accepted while IsRequestRunning is set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.Commands.Factory;
using KVM.Protocol.SNMP;
using KVM.Protocol.SNMP.Commands;
using KVM.Utilities;
using log4net;

namespace KVM.Protocol.Preview
{
    public class KvmPreviewImage
    {
        #region Declarations

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public const int C_PreviewImagePixelDivider = 4;
        /// <summary>
        /// 160 pixels at 3 bytes each give the 480 bytes of C_BytesPerPacket.
        /// </summary>
        public const int C_PixelPerPacket = 160;
        public const int C_BytesPerPacket = 480;
        public const int C_DefaultWidth = 480;
        public const int C_DefaultHeight = 270;

        /// <summary>
        /// Deadline in milliseconds set after a request has been sent successfully, before its
        /// first packet arrives.
        /// </summary>
        private const int c_InitialTimeout = 400;
        /// <summary>
        /// Deadline in milliseconds renewed by each accepted packet, so a block only fails when the
        /// gap between packets grows too long.
        /// </summary>
        private const int c_InterPacketTimeout = 100;

        /// <summary>
        /// RequestImage returns Success, Cancelled, Timeout or Exception.
        /// </summary>
        public enum PreviewRequestReturnValue
        {
            Exception = 0x01,
            Error = 0x02,
            Timeout = 0x03,
            Cancelled = 0x05,
            Success = 0x0a,
        }

        public ExtenderId _extId;
        private readonly ICommandFactory _commandFactory;
        private int _currentPartCounter = 0;
        private Stopwatch _stopWatch = null;
        private ColorEncoding _encoding;

        /// <summary>
        /// Current Position of Pixels
        /// </summary>
        private int _currentx = 0;
        /// <summary>
        /// Row being filled. AppendBytestream stops writing once it reaches BitmapHeight, and
        /// RequestImage treats that value as the end of the image.
        /// </summary>
        private int _currenty = 0;
        private Rectangle _rect;
        private int _actualWidth;
        private int _actualHeight;
        /// <summary>
        /// One byte per Pixel and colour - 3 bytes / pixel
        /// </summary>
        private byte[] _image_buf = null;
        /// <summary>
        /// UTC deadline read by HasTimedOut. SendPreviewRequest sets it and AppendBytestream pushes
        /// it forward.
        /// </summary>
        private DateTime _timeout;

        /// <summary>
        /// Guards _image_buf and the cursor reset, so a snapshot never holds a half-written packet.
        /// </summary>
        private object threadLock;

        /// <summary>
        /// Number of the current request, taken at the start of RequestImage. It lies in 1..255.
        /// </summary>
        public uint RequestNr
        {
            get;
            private set;
        }

        public int BitmapWidth
        {
            get;
            private set;
        }

        public int BitmapHeight
        {
            get;
            private set;
        }

        /// <summary>
        /// Number of packets accepted since the last reset in RequestImage, including packets whose
        /// bytes ran past the end of the row.
        /// </summary>
        public int TotalPackets
        {
            get;
            private set;
        }

        public byte LastPacketNumber
        {
            get;
            internal set;
        }

        /// <summary>
        /// Set in the finally block of RequestImage, so it also records runs that were cancelled,
        /// timed out or threw.
        /// </summary>
        public TimeSpan LastPreviewRequestDuration
        {
            get;
            set;
        }

        /// <summary>
        /// True only after a RequestImage run in which every row arrived with no cancellation,
        /// timeout or exception.
        /// </summary>
        public bool IsImageComplete
        {
            get;
            private set;
        }

        /// <summary>
        /// Gate for AppendBytestream. Packets that arrive while it is false are dropped.
        /// </summary>
        public bool IsRequestRunning
        {
            get; private set;
        }

        /// <summary>
        /// Static, so it is shared by every instance and consecutive requests get consecutive
        /// numbers.
        /// </summary>
        private static uint s_RequestNumberCounter = 0x01;

        /// <summary>
        /// Wraps so that 0 is never returned: starting from 1, the calls give 2, 3 … 255. At 255
        /// the counter resets to 0 and the increment then gives 1.
        /// </summary>
        private static uint GetNextRequestNumber()
        {
            if (s_RequestNumberCounter >= 0xff)
            {
                s_RequestNumberCounter = 0;
            }

            s_RequestNumberCounter++;

            return s_RequestNumberCounter;
        }
        #endregion

        #region Methods

        /// <summary>
        /// The buffer holds 3 bytes per pixel. For example, 480×270 gives 129,600 pixels, which is
        /// 388,800 bytes.
        /// </summary>
        public KvmPreviewImage(uint Xmax, uint Ymax, ColorEncoding enc, ExtenderId extId, ICommandFactory commandFactory)
        {
            BitmapWidth = (int)Xmax;
            BitmapHeight = (int)Ymax;
            threadLock = new object();
            _encoding = enc;
            _extId = extId;
            _commandFactory = commandFactory;

            TotalPackets = 0;
            this.IsImageComplete = false;
            IsRequestRunning = false;
            _image_buf = new byte[BitmapWidth * BitmapHeight * 3];
        }

        /// <summary>
        /// A copy of the pixels, BitmapWidth x BitmapHeight, 3 bytes R, G, B per pixel row by row
        /// (stride BitmapWidth * 3), as the GUI's Rgb24 bitmap takes them.
        /// </summary>
        public byte[] GetImageBuffer()
        {
            lock (threadLock)
            {
                // Cloning under the lock returns a snapshot the caller can keep, while
                // AppendBytestream goes on writing the live buffer.
                return (byte[])_image_buf.Clone();
            }
        }

        public void AppendBytestream(List<byte> byteStream)
        {
            if (!this.IsRequestRunning) { return; } // discard old / post-response packets
            
            // All rows are filled, so further packets for this run are ignored.
            if (_currenty >= BitmapHeight) { return; }

            // Counted before the bytes are decoded, so a packet that adds no pixels still counts.
            TotalPackets += 1;

            lock (threadLock)
            {
                // Only complete 3-byte groups are used. For example, 481 bytes give triplets
                // starting at 0 … 477, which is 160 pixels; the final byte is ignored.
                for (int iByt = 0; (iByt + 2) < byteStream.Count(); iByt += 3)
                {
                    // A packet never wraps into the next row. Bytes past the end of the row are
                    // dropped.
                    if (_currentx >= BitmapWidth)
                        break;
                    // Byte offset of the pixel. For width 480, row 2 and column 10 this is
                    // (2·480+10)·3 = 2910.
                    int pos = (_currenty * BitmapWidth + _currentx) * 3;
                    switch (_encoding)
                    {
                        // Each Y, U, V triplet is converted to one RGB pixel through Yuv2Rgb
                        // before it is stored.
                        case ColorEncoding.YUV:
                            byte y = byteStream[iByt];
                            byte u = byteStream[iByt + 1];
                            byte v = byteStream[iByt + 2];

                            Yuv2Rgb convert = new Yuv2Rgb(y, u, v);

                            var red = convert.R;
                            var green = convert.G;
                            var blue = convert.B;

                            _image_buf[pos] = (byte)red;
                            _image_buf[pos + 1] = (byte)green;
                            _image_buf[pos + 2] = (byte)blue;
                            break;

                        // RGB triplets are stored unchanged in R, G, B order.
                        case ColorEncoding.RGB:
                            var r = byteStream[iByt];
                            var g = byteStream[iByt + 1];
                            var b = byteStream[iByt + 2];

                            _image_buf[pos] = r;
                            _image_buf[pos + 1] = g;
                            _image_buf[pos + 2] = b;
                            break;

                        default:
                            // The exception reaches the caller of AppendBytestream, after
                            // TotalPackets was already incremented. The lock statement releases
                            // threadLock.
                            throw new Exception("Invalid ColorEncoding");
                    }
                    _currentx++;
                }
            }
            // The row only advances once it is full. A packet that ends mid-row leaves the cursor
            // where the next packet continues.
            if (_currentx >= BitmapWidth)
            {
                ++_currenty;
                _currentx = 0;
            }

            // Every accepted packet moves the deadline 100 ms ahead.
            _timeout = DateTime.UtcNow.AddMilliseconds(c_InterPacketTimeout);
        }

        public void SetActualSize(uint width, uint height)
        {
            _actualHeight = (int)height;
            _actualWidth = (int)width;
        }

        /// <summary>
        /// Fills the image from its first row: asks the extender for rowsPerRequest rows at a time
        /// and waits until they have arrived (AppendBytestream), the extender stays silent too long
        /// (400 ms for the first packet, 100 ms between packets) or ct is cancelled.
        /// rowsPerRequest: read count
        /// </summary>
        internal PreviewRequestReturnValue RequestImage(uint rowsPerRequest, CancellationToken ct, uint interpacketGap = 0)
        {
            // Both loops continue only while this stays Success, so the first cancellation or
            // timeout ends the whole run.
            PreviewRequestReturnValue result = PreviewRequestReturnValue.Success;
            _stopWatch = Stopwatch.StartNew();
            lock (threadLock)
            {
                // The cursor is reset under the same lock the pixel writes use, and before
                // IsRequestRunning is set.
                _currentx = 0;
                _currenty = 0;
                TotalPackets = 0;
                IsImageComplete = false;
            }
            RequestNr = GetNextRequestNumber();
            // Set only after the reset and the new request number, so the first packet accepted is
            // written at row 0.
            IsRequestRunning = true;
            try
            {
                // Requests one block per pass. For example, with height 270 and 100 rows per
                // request, it asks for rows starting at 0, 100 and 200.
                while (_currenty < BitmapHeight && result == PreviewRequestReturnValue.Success)
                {
                    // The last block is cut at the image height. In the example above the third
                    // block waits only until row 270.
                    int lastRow = Math.Min(_currenty + (int)rowsPerRequest, BitmapHeight);
                    SendPreviewRequest(_extId, _commandFactory, RequestNr, (uint)_currenty, rowsPerRequest, interpacketGap);

                    // AppendBytestream advances _currenty on another thread. This loop only
                    // watches it.
                    while (_currenty < lastRow)
                    {
                        // Cancellation is checked before the deadline, so Cancelled wins when both
                        // apply.
                        if (ct.IsCancellationRequested)
                        {
                            result = PreviewRequestReturnValue.Cancelled;
                            break;
                        }
                        if (HasTimedOut())
                        {
                            _logger.Debug("Preview of " + _extId + " timed out in row " + _currenty);
                            result = PreviewRequestReturnValue.Timeout;
                            break;
                        }
                        // Polls every 5 ms instead of blocking on a signal.
                        Thread.Sleep(5);
                    }
                }
                // An image counts as complete only when every block arrived.
                IsImageComplete = result == PreviewRequestReturnValue.Success;
            }
            catch (Exception e)
            {
                _logger.Error("Preview request failed", e);
                result = PreviewRequestReturnValue.Exception;
            }
            finally
            {
                // Clearing the flag here, whatever the outcome, makes late packets from this run
                // get discarded.
                IsRequestRunning = false;
                _stopWatch.Stop();
                LastPreviewRequestDuration = _stopWatch.Elapsed;
            }
            return result;
        }

        private void SendPreviewRequest(ExtenderId destinationMac, ICommandFactory commandFactory, uint requestNr, uint YStartPos, uint rows, uint interpacketGap)
        {
            if (commandFactory != null)
            {
                // Limits rows to those remaining. For example, start row 200 with 100 requested
                // and height 270 sends 70.
                if ((YStartPos + rows) > BitmapHeight) { rows = (uint)(BitmapHeight - _currenty); }

                // The command carries the request number, row count, start row, full image size,
                // the inter-packet gap and the PC's IP address from GlobalSettings.
                ITransceiveable command = commandFactory.MakeGetRequestPreviewCommand(requestNr, rows, YStartPos, (ushort)BitmapWidth, (ushort)BitmapHeight, interpacketGap, GlobalSettings.Current.PCIPAdress);
                // Sent to the extender's CPU UDP port.
                var success = KvmProtocol.Send(destinationMac, command, EnumCollection.UDPPort.CPU);

                // If the send fails, _timeout keeps its earlier value, so the wait in RequestImage
                // ends once that older deadline has passed.
                if (success)
                {
                    _timeout = DateTime.UtcNow.AddMilliseconds(c_InitialTimeout);
                }
            }
        }

        /// <summary>
        /// Strictly later than the deadline counts as a timeout.
        /// </summary>
        private bool HasTimedOut()
        {
            if (DateTime.UtcNow > _timeout)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion
    }
}
