/*
 * Collects preview frames that extenders send over UDP and turns them into bitmaps. RequestPreview
 * chooses a downscale divider and packet gap for the extender type, sizes a pixel buffer and sends
 * the request. PreviewListener then feeds raw packets to ProcessReceivedpacket, ProcessRXQueue
 * parses their header, and PreviewPackageHandler writes each packet into the buffer; the last
 * packet completes the frame, and a Bitmap is stored in ReadyPreviewImages. Both queues are
 * drained by polling loops that run for the object's lifetime, and _previewLock guards buffers and
 * finished images. The divider, gap and source size are single fields that each RequestPreview
 * overwrites, so they reflect only the latest request.
 */
using System;
using SystemDrawing = System.Drawing;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using KVM.Protocol.Classes;
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.Commands.Factory;
using KVM.Protocol.EnumCollection;
using KVM.Utilities;
using log4net;

namespace KVM.Protocol.Preview
{
    public partial class PreviewManager
    {
        protected static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Raw frame buffer per extender at three bytes per pixel. RequestPreview creates it, and
        /// it is dropped once the frame completes.
        /// </summary>
        private Dictionary<ExtenderId, byte[]> previewImages;
        public Dictionary<ExtenderId, SystemDrawing.Bitmap> ReadyPreviewImages;
        /// <summary>
        /// Per-extender downscaled size, stored under the keys 'w' and 'h'.
        /// </summary>
        private Dictionary<ExtenderId, Dictionary<char, uint>> previewImagesResolution;
        private readonly object _previewLock = new object();

        private readonly BlockingCollection<Tuple<IPEndPoint, byte[]>> _rxQueue = new BlockingCollection<Tuple<IPEndPoint, byte[]>>();
        private readonly BlockingCollection<Tuple<IPAddress, uint, uint, uint, byte[]>> _previewQueue = new BlockingCollection<Tuple<IPAddress, uint, uint, uint, byte[]>>();
        public PreviewListener PreviewListener;

        public PreviewManager()
        {
            //Init Properties
            if (previewImages == null)
                previewImages = new Dictionary<ExtenderId, byte[]>();
            if (previewImagesResolution == null)
                previewImagesResolution = new Dictionary<ExtenderId, Dictionary<char, uint>>();
            if (ReadyPreviewImages == null)
                ReadyPreviewImages = new Dictionary<ExtenderId, SystemDrawing.Bitmap>();

            // Saved images go into one subfolder per extender under this folder. Their names are
            // the prefix plus an index that cycles through maxFileCount values.
            tempFilePath = @"C:\Temp";
            filenamePrefix = "PreviewImage";
            maxFileCount = 13;


            // Listens on the address of the network interface named in the global settings.
            if (this.PreviewListener == null)
                this.PreviewListener = new PreviewListener(UDPWraper.GetIPFromInterface(GlobalSettings.Current.NetworkInterfaceName));
            // Both loops never end: on threads of their own, so they do not hold up the pool the
            // listener's receive callbacks run on.
            Task.Factory.StartNew(() => PreviewPackageHandler(), TaskCreationOptions.LongRunning);
            Task.Factory.StartNew(() => ProcessRXQueue(), TaskCreationOptions.LongRunning);
        }

        private uint extenderVideoWidth { get; set; }
        private uint extenderVideoHeight { get; set; }


        private uint videoDivider { get; set; }
        private ColorEncoding ColorEnc { get; set; }


        /// <summary>
        /// Only enqueues, so the caller returns at once. The resolution passed here travels along,
        /// but PreviewPackageHandler sizes frames from what RequestPreview stored.
        /// </summary>
        public void HandlePreviewPackages(IPAddress srcip, uint ohorizontalres, uint overticalres, uint packetcount, byte[] imagedata)
        {
            _previewQueue.Add(new Tuple<IPAddress, uint, uint, uint, byte[]>(srcip, ohorizontalres, overticalres, packetcount, imagedata));
        }

        /// <summary>
        /// A packet is dropped in three cases: its extender id is 0, RequestPreview set up no
        /// buffer and size for it, or its index is past the frame's last. A frame has
        /// w*h/C_PIXELS_PER_PACKET packets indexed from 0, and the last index builds the bitmap.
        /// Because the buffer is then removed, later packets are dropped until the next
        /// RequestPreview.
        /// </summary>
        private void PreviewPackageHandler()
        {
            while (true)
            {
                if (_previewQueue.Count > 0)
                {
                    Tuple<IPAddress, uint, uint, uint, byte[]> tup;
                    if (_previewQueue.TryTake(out tup))
                    {
                        ExtenderId ex = KvmProtocol.GetExtenderIdfromIP(tup.Item1);
                        AddPixel(ex, tup.Item4, tup.Item5);
                      
                        lock (_previewLock)
                        if (ex != 0 && previewImages.ContainsKey(ex) && previewImagesResolution.ContainsKey(ex)
                            && tup.Item4 < ((previewImagesResolution[ex]['w'] * previewImagesResolution[ex]['h']) / C_PIXELS_PER_PACKET))
                        {
                            // The buffer AddPixel returns replaces the stored one.
                            previewImages[ex] = AddPixel(previewImages[ex], tup.Item5, tup.Item4);
                            lastPacket = tup.Item4;
                            // Completion depends only on the last index, so a frame is built even
                            // if earlier packets were lost; those regions keep whatever the buffer
                            // held before.
                            if ((lastPacket + 1) == ((previewImagesResolution[ex]['w'] * previewImagesResolution[ex]['h']) / C_PIXELS_PER_PACKET))
                            {
                                CreateBitmapfromData(ex);
                                previewImages.Remove(ex);
                            }
                        }
                    }
                }
                else                
                    Thread.Sleep(50);                
            }
        }

        
        /// <summary>
        /// A zero width or height stops here, and nothing is sent.
        /// </summary>
        public void RequestPreview(BaseKvmExtender extender, uint scale)
        {
            extenderVideoWidth = extender.VideoWidth;
            extenderVideoHeight = extender.VideoHeight;

            if (extenderVideoWidth == 0 || extenderVideoHeight == 0)
            {
                _logger.Warn("Preview not requested: Invalid Extender Video width and/or height parameter");
                return;
            }
            // scale is unsigned, so this only catches 0.
            if (scale <= 0)
            {
                scale = 1;
            }
            // The gap is 150 when the downscaled width exceeds 1680 and 100 otherwise. Only the
            // Flexline, MCFiber and SC branch keeps it; every other branch sets its own. For
            // example, a 3840-wide Flexline at scale 2 gives 1920 > 1680, so the gap is 150 and
            // the divider 2.
            if (extender.VideoWidth / scale > 1680)
            {
                interPacketGap = 150;
            }
            else
            {
                interPacketGap = 100;
            }

            // scale maps to a power-of-two divider: 1 gives 1, 2 gives 2, 3 or 4 give 4, and 5 or
            // more give 8. The Flexline, MCFiber and SC branch stops at 4.
            if(extender.IsUvx)
            {
                if (scale > 4)
                    videoDivider = 8;
                else if (scale > 2)
                    videoDivider = 4;
                else if (scale > 1)
                    videoDivider = 2;
                else
                    videoDivider = 1;
                interPacketGap = 120;
                ColorEnc = ColorEncoding.RGB;
            }       
            else if (extender.IsFlexline || extender.IsMCFiber || extender.IsSCExtender)
            {
                if (scale > 2)
                    videoDivider = 4;
                else if (scale > 1)
                    videoDivider = 2;
                else
                    videoDivider = 1;
                ColorEnc = ColorEncoding.RGB;
            }                    
            else if(extender.IsMx)
            {
                // Ignores scale and always uses divider 4 and YUV. It also connects the extender's
                // preview channel to this PC's interface address before the request goes out.
                videoDivider = 4;
                ColorEnc = ColorEncoding.YUV;
                interPacketGap = 120;
                extender.ConnectChannelTo(UDPWraper.GetIPFromInterface(GlobalSettings.Current.NetworkInterfaceName).ToUInt32(), DestinationChannel.PREVIEW);
            }
            else
            {
                if (scale > 4)
                    videoDivider = 8;
                else if (scale > 2)
                    videoDivider = 4;
                else if (scale > 1)
                    videoDivider = 2;
                else
                    videoDivider = 1;
                interPacketGap = 100;
                ColorEnc = ColorEncoding.RGB;
            }          

            //Init Image Parameters
            lock (_previewLock)
            {
            // The size entry is replaced on every request. The buffer is reused only if its length
            // already equals w*h*3; a 1920x1080 source at divider 4 needs 480*270*3 = 388800
            // bytes. A reused buffer keeps the previous frame's pixels until packets overwrite
            // them.
            if (!previewImagesResolution.TryAdd(extender.ExtenderID, new Dictionary<char, uint> { { 'w', extenderVideoWidth / videoDivider }, { 'h', extenderVideoHeight / videoDivider } }))
                previewImagesResolution[extender.ExtenderID] = new Dictionary<char, uint> { { 'w', extenderVideoWidth / videoDivider }, { 'h', extenderVideoHeight / videoDivider } };
            if (!previewImages.TryAdd(extender.ExtenderID, new byte[previewImagesResolution[extender.ExtenderID]['w'] * previewImagesResolution[extender.ExtenderID]['h'] * 3]))
                if (previewImages[extender.ExtenderID].Length != previewImagesResolution[extender.ExtenderID]['w'] * previewImagesResolution[extender.ExtenderID]['h'] * 3)
                    previewImages[extender.ExtenderID] = new byte[previewImagesResolution[extender.ExtenderID]['w'] * previewImagesResolution[extender.ExtenderID]['h'] * 3];
            }

            //Send Request
            SendPreviewRequest(extender.ExtenderID, extender.CommandFactory, requestNr: 1, YStartPos: 0, rows: extenderVideoHeight / videoDivider, interpacketGap: interPacketGap);
            // Reset only after the request has been sent.
            lastPacket = 0;
        }

        /// <summary>
        /// lastPacket is the index PreviewPackageHandler wrote last. count and lastpacket are
        /// updated by ProcessRXQueue, and count returns to 0 on each packet numbered 0.
        /// </summary>
        uint lastPacket;
        ushort count;
        ushort lastpacket;
        uint interPacketGap;

        #region Image creation
        private SystemDrawing.Bitmap CopyDataToBitmap(byte[] data, uint w, uint h)
        {
            //Here create the Bitmap to the know height, width and format

            SystemDrawing.Bitmap bmp = new SystemDrawing.Bitmap((UInt16)w, (UInt16)h, SystemDrawing.Imaging.PixelFormat.Format24bppRgb);

            //Create a BitmapData and Lock all pixels to be written 

            SystemDrawing.Imaging.BitmapData bmpData = bmp.LockBits(
                                 new SystemDrawing.Rectangle(0, 0, bmp.Width, bmp.Height),
                                 SystemDrawing.Imaging.ImageLockMode.WriteOnly, bmp.PixelFormat);

            //Copy the data from the byte array into BitmapData.Scan0

            int rowBytes = (int)w * 3;
            // Bitmap rows are padded to a multiple of four bytes, so the packed data is copied one
            // row at a time. At w = 250 a source row is 750 bytes while Stride is 752.
            for (int y = 0; y < (int)h; y++)
                Marshal.Copy(data, y * rowBytes, IntPtr.Add(bmpData.Scan0, y * bmpData.Stride), rowBytes);

            //Unlock the pixels

            bmp.UnlockBits(bmpData);
            //Return the bitmap 
            return bmp;
        }
        #endregion
        /// <summary>
        /// Runs under _previewLock from PreviewPackageHandler. It replaces any earlier bitmap for
        /// the same extender.
        /// </summary>
        private void CreateBitmapfromData(ExtenderId extender)
        {
            SystemDrawing.Bitmap tmpBitmap;
            tmpBitmap = CopyDataToBitmap(previewImages[extender], previewImagesResolution[extender]['w'], previewImagesResolution[extender]['h']);

            if (!ReadyPreviewImages.TryAdd(extender, tmpBitmap))
                ReadyPreviewImages[extender] = tmpBitmap;
        }

        #region Bitmap saving
        private enum ColorEncoding
        {
            YUV, 
            RGB,
            BGR
        }

        /// <summary>
        /// Encodes the finished image as BMP into memory; returns null when no image is ready for
        /// that extender.
        /// </summary>
        public byte[] BitmapByteArray(ExtenderId extender, bool removeaftersave = false)
        {
            lock (_previewLock)
            if (ReadyPreviewImages.ContainsKey(extender))
            {
                using (MemoryStream mstream = new MemoryStream())
                {
                    ReadyPreviewImages[extender].Save(mstream, System.Drawing.Imaging.ImageFormat.Bmp);
                    var ms = mstream.ToArray();
                    if (removeaftersave == true)
                    {
                        ReadyPreviewImages.Remove(extender);
                    }
                    return ms;
                }                               
            }
            return null;
        }

        /// <summary>
        /// Each ready image is written to the next rotating name in its extender's folder.
        /// </summary>
        public void SaveImage(PreviewImageFormat imageFormat = PreviewImageFormat.BMP, long quality = 100, bool removeaftersave = false)
        {
            lock (_previewLock)
            foreach (var couple in ReadyPreviewImages)
            {
                string path = GetNextFilePath(couple.Key.ToString());

                // Formats other than BMP and JPEG write nothing.
                if (imageFormat == PreviewImageFormat.BMP)
                    couple.Value.Save(path + ".bmp");
                else if (imageFormat == PreviewImageFormat.JPEG)
                    SaveJPG(couple.Value, path + ".jpg", quality);
                if (removeaftersave == true)
                    ReadyPreviewImages.Remove(couple.Key);
            }
        }

        public void SaveImage(ExtenderId extender, PreviewImageFormat imageFormat = PreviewImageFormat.BMP, long quality = 100, bool removeaftersave = false)
        {
            string path = GetNextFilePath(extender.ToString());
            lock (_previewLock)
            if (ReadyPreviewImages.ContainsKey(extender))
            {
                if (imageFormat == PreviewImageFormat.BMP)
                    ReadyPreviewImages[extender].Save(path + ".bmp");
                else if (imageFormat == PreviewImageFormat.JPEG)
                    SaveJPG(ReadyPreviewImages[extender], path + ".jpg", quality);

                if (removeaftersave == true)
                    ReadyPreviewImages.Remove(extender);
            }
        }
        #endregion

        #region Preview Command
        /// <summary>
        /// Nothing is sent when the command factory is null. The width and height sent are the
        /// shared fields from the latest RequestPreview divided by videoDivider, and the command,
        /// which carries the PC address from the global settings, goes to the extender's CPU port.
        /// </summary>
        private void SendPreviewRequest(ExtenderId destinationMac, ICommandFactory commandFactory, uint requestNr, uint YStartPos, uint rows, uint interpacketGap)
        {
            if (commandFactory != null)
            {
                var previewCommand = commandFactory.MakeGetRequestPreviewCommand(requestNr, rows, YStartPos,
                    (ushort)(extenderVideoWidth / videoDivider), (ushort)(extenderVideoHeight / videoDivider),
                    interpacketGap, GlobalSettings.Current.PCIPAdress);
                KvmProtocol.Send(destinationMac, previewCommand, UDPPort.CPU);
            }
        }
        #endregion

        #region File Handling
        /// <summary>
        /// Finds the oldest and newest files by last write time. When the folder already holds
        /// maxFileCount files, the oldest is deleted. The new index is one past the newest file's
        /// index and wraps to 0 after maxFileCount-1, so newest PreviewImage5.bmp gives
        /// PreviewImage6 and PreviewImage12.jpg gives PreviewImage0. The path has no extension, and
        /// callers add it.
        /// </summary>
        private string GetNextFilePath(string extenderId)
        {
            string tempfilepath = Path.Combine(tempFilePath, extenderId);
            string newfilename = filenamePrefix;

            #region Create directory if not exists
            System.IO.Directory.CreateDirectory(tempfilepath);
            #endregion

            string[] fileArray = Directory.GetFiles(tempfilepath);

            DateTime? smallestTime = null, biggestTime = null;
            string fileWithSmallestTime = string.Empty, fileWithBiggestTime = string.Empty;
            foreach (string file in fileArray)
            {
                FileInfo fi = new FileInfo(file);

                if (smallestTime == null)
                {
                    smallestTime = biggestTime = fi.LastWriteTime;
                    fileWithSmallestTime = fileWithBiggestTime = fi.Name;
                }
                else
                {
                    if (fi.LastWriteTime < smallestTime)
                    {
                        smallestTime = fi.LastWriteTime;
                        fileWithSmallestTime = fi.Name;
                    }
                    else if (fi.LastWriteTime > biggestTime)
                    {
                        biggestTime = fi.LastWriteTime;
                        fileWithBiggestTime = fi.Name;
                    }
                }
            }


            // Counts every file in the folder, whatever its name.
            if (fileWithSmallestTime != string.Empty && fileArray.Length == maxFileCount)
                File.Delete(Path.Combine(tempfilepath, fileWithSmallestTime));

            if (fileWithBiggestTime != string.Empty)
            {
                // The first run of digits in the newest file's name is read as its index.
                var fileindex = int.Parse(Regex.Match(fileWithBiggestTime, @"\d+").Value);

                if (fileindex < (maxFileCount - 1))
                    newfilename += (fileindex + 1);
                else
                    newfilename += "0";
            }
            else
                newfilename += "0";

            return Path.Combine(tempfilepath, newfilename);
        }
        #endregion

        #region Process Methods
        private string tempFilePath;
        private string filenamePrefix;
        private int maxFileCount;

        /// <summary>
        /// Only enqueues; parsing happens on the ProcessRXQueue loop.
        /// </summary>
        public void ProcessReceivedpacket(IPEndPoint senderAdress, byte[] data, UDPPort port)
        {
            _rxQueue.Add(new Tuple<IPEndPoint, byte[]>(senderAdress, data));
        }

        private void ProcessRXQueue()
        {
            while (true)
            {
                if (_rxQueue.Count > 0)
                {
                    Tuple<IPEndPoint, byte[]> tup;

                    if (_rxQueue.TryTake(out tup))
                    {
                        var srcip = tup.Item1.Address;
                        
                        var data = tup.Item2;

                        // The packet starts with four UInt16 fields: horizontal resolution,
                        // vertical resolution, one skipped field, and the packet index. The rest
                        // is pixel data.
                        ByteStream dataStr = new ByteStream(data);

                        var horizontalresolution = dataStr.ReadUInt16();
                        var overticalres = dataStr.ReadUInt16();
                        dataStr.ReadUInt16();
                        var packetcount = dataStr.ReadUInt16();
                        var imagedata = dataStr.RemainingBytes();


                        count++;

                        if(packetcount == 0)
                        {
                            count = 0;
                        }
                        lastpacket = packetcount;

                        try
                        {

                            // Hands the packet to the instance held by KvmProtocol.PreviewManager,
                            // not necessarily this one. Exceptions are logged so the loop keeps
                            // running.
                            KvmProtocol.PreviewManager.HandlePreviewPackages(srcip, horizontalresolution, overticalres, packetcount, imagedata.ToArray());
                        }
                        catch (Exception e)
                        {
                            _logger.Error("Error while handling preview package");
                            _logger.Error(e);
                        }

                    }
                }
                else
                    Thread.Sleep(50);
            }
        }
        #endregion

        /// <summary>
        /// quality becomes the JPEG encoder's Quality parameter, on GDI+'s 0 to 100 scale.
        /// </summary>
        private void SaveJPG(SystemDrawing.Bitmap bmp, string filename, long quality)
        {
            System.Drawing.Imaging.EncoderParameters eps = new System.Drawing.Imaging.EncoderParameters(1);
            eps.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);

            bmp.Save(filename, GetEncoder(System.Drawing.Imaging.ImageFormat.Jpeg), eps);
        }

        private System.Drawing.Imaging.ImageCodecInfo GetEncoder(System.Drawing.Imaging.ImageFormat format)
        {
            // Single throws unless exactly one codec matches the format's Guid.
            return System.Drawing.Imaging.ImageCodecInfo.GetImageDecoders().Single(codec => codec.FormatID == format.Guid);
        }
    }
}
