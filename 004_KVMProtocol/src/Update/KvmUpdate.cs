/*
 * Extracts update images that are hidden in the pixel data of a bitmap file. The constructor
 * decodes the bitmap into a byte stream and reads only its header to learn the file version and
 * the update target. LoadData later decodes the bitmap again and pulls fixed-size blocks out of it
 * in a set order. Each block has its padding stripped, is filled out to full size with 0xFF, and
 * carries a 16-bit CRC in its last two bytes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.EnumCollection;
using KVM.Protocol.Interfaces;
using KVM.Utilities;
using KVM.Protocol.Commands;
using log4net;

namespace KVM.Protocol.Update
{
    public class KvmUpdate : BaseKvmUpdate
    {
        private const int LABEL_OFFSET    = 32;
        private const int OLD_ADDR_FW_SIZE = 64 * 1024;       // 64KB
        private const int NEW_FW_SIZE     = 384 * 1024;       // 384KB
        private const int FLASH_BIT_SIZE  = 384 * 1024;       // 384KB
        private const int BOOT_SIZE       = 64 * 1024;        // 64KB
        private const int MX_FW_SIZE      = 1024 * 1024;      // 1MB
        private const int MX_BIT_SIZE     = 1024 * 1024;      // 1MB

        /// <summary>
        /// These are filled only by a successful LoadData and are null until then; _bootData is
        /// filled only for SVX targets.
        /// </summary>
        private ICollection<byte> _bootData;
        private ICollection<byte> _firmwareData;
        private ICollection<byte> _localData;
        private ICollection<byte> _remoteData;

        public int BitmapWidth { get; set; }
        public int BitmapHeight { get; set; }
        public UInt16 Version { get; set; }
        public ICollection<byte> BootData => _bootData;

        public override ICollection<byte> GetFirmwareData() => _firmwareData;

        public override ICollection<byte> GetLocalData() => _localData;
        public override ICollection<byte> GetRemoteData() => _remoteData;

        private static readonly ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private readonly Object loadDataLock = new ();

        /// <summary>
        /// Reads only the header here and records the bitmap size. On any failure the error is
        /// logged, Version stays 0 and Target is not set by this class.
        /// </summary>
        public KvmUpdate(String file)
        {
            File = file;

            try
            {
                using var bitmap = new Bitmap(file);
                BitmapWidth = bitmap.Width;
                BitmapHeight = bitmap.Height;
                using var rawdata = new ByteStream(new BitmapDecoder(bitmap));
                ReadHeader(rawdata);
            }
            catch (Exception e)
            {
                _logger.Warn("Couldn't load bitmap file from path: \"" + file + "\"", e);
            }
        }

        /// <summary>
        /// For MX targets, Version is shown as high byte dot low byte, so 0x0203 gives "2.3"; for
        /// other targets it is shown in decimal, so 0x0203 gives "515".
        /// </summary>
        public override String Firmware
        {
            get
            {
                if (Target == UpdateTarget.MX)
                    return $"{(byte)(Version >> 8)}.{(byte)Version}" + " | " + Path.GetFileName(File);
                else
                    return Version.ToString() + " | " + Path.GetFileName(File);
            }
        }

        /// <summary>
        /// Each read advances the stream, so the order of reads must match the header layout even
        /// though only the file version and the target byte are kept.
        /// </summary>
        private void ReadHeader(ByteStream stream)
        {
            stream.ReadByte(); // read reserved
            stream.ReadByte(); // read data HiByte
            stream.ReadUInt32(); // read version
            stream.ReadUInt32(); // read size
            stream.ReadByte(); // read reserved
            stream.ReadUInt32(); // read CRC
            Version = stream.ReadUInt16(); // read file version
            stream.ReadByte(); // read HW revision low
            stream.ReadUInt16(); // read HW revision high
            stream.ReadByte(); // read reserved
            stream.ReadUInt16(); // read padding size
            var target = stream.ReadByte(); // read target
            stream.ReadByte(); // read flags
            stream.ReadUInt16(); // read software version
            stream.ReadUInt16(); // read CRC

            // Values that are not defined in UpdateTarget become UNKNOWN instead of an undefined
            // enum value.
            if (Enum.IsDefined(typeof(UpdateTarget), target))
                Target = (UpdateTarget)target;
            else
            {
                Target = UpdateTarget.UNKNOWN;
                _logger.Warn($"Illegal UpdateTarget in Bitmap! ({target})");
            }
        }

        /// <summary>
        /// Returns a buffer of exactly size bytes. The block header gives the payload length, the
        /// number of data bytes per part, and the padding length that follows each part.
        /// </summary>
        private ICollection<byte> LoadBlock(ByteStream rawdata, int size)
        {
            rawdata.ReadByte(); // read reserved
            rawdata.ReadByte(); // read data HiByte
            rawdata.ReadUInt32(); // read version
            var length = rawdata.ReadUInt32(); // read size
            var padding = rawdata.ReadByte(); // read padding size
            var parts = rawdata.ReadUInt32(); // read parts
            var target = rawdata.ReadUInt16(); // read target
            rawdata.ReadByte();
            var fileCRC = rawdata.ReadUInt16(); // read CRC from file
            rawdata.ReadByte();
            rawdata.ReadUInt16();
            rawdata.ReadByte(); // read flags
            rawdata.ReadByte(); // read reserved
            rawdata.ReadUInt16(); // read firmware revision high
            rawdata.ReadUInt16(); // read firmware revision low

            var blockData = new byte[size];

            var index = 0;
            var x = 0;

            // Copies parts bytes, skips padding, and repeats. For example, with length 7, parts 3
            // and padding 1, it reads 3 bytes, skips 1, reads 3, skips 1, then reads 1. A length
            // larger than size overruns blockData and throws.
            while (x < length)
            {
                if (index < parts)
                {
                    blockData[x] = rawdata.ReadByte();
                    index++;
                    x++;
                }
                else
                {
                    rawdata.ReadString(padding);
                    index = 0;
                }
            }

            // Skips the padding after the last, possibly partial, part.
            rawdata.ReadString(padding);

            // Fills the unused tail with 0xFF.
            for (; x < size; x++)
                blockData[x] = 0xFF;

            // calculate new CRC for these targets
            if (target < 4242 || target == 4444) 
            {
                fileCRC = 0;

                for (var i = 0; i < size - 2; i++)
                {
                    if (i % 2 == 0)
                        fileCRC += (ushort)(blockData[i] << 8);
                    else
                        fileCRC += blockData[i];
                }

                fileCRC = (ushort)(0xFFFF - fileCRC);
            }

            // Stores the CRC big-endian in the last two bytes, overwriting whatever data or fill
            // was there.
            blockData[size - 2] = (byte)(fileCRC >> 8);
            blockData[size - 1] = (byte)fileCRC;

            return blockData;
        }

        /// <summary>
        /// A repeat call after success returns immediately. After a failure DataLoaded stays false,
        /// blocks assigned before the error are kept, and the next call retries.
        /// </summary>
        public override bool LoadData()
        {
            lock (loadDataLock) 
            {
                if (DataLoaded)
                { // Data file was already loaded from a prior call, return immediately
                    return DataLoaded;
                }
                try
                {
                    using var bitmap = new Bitmap(File);
                    using var rawdata = new ByteStream(new BitmapDecoder(bitmap));
                    // The blocks are read in sequence from one stream, so the order remote, local,
                    // firmware (then boot) must match their order in the image.
                    _remoteData = LoadBlock(rawdata, MX_BIT_SIZE);
                    _localData = LoadBlock(rawdata, MX_BIT_SIZE);
                    _firmwareData = LoadBlock(rawdata, MX_BIT_SIZE);
                    if (Target == UpdateTarget.SVX)
                        _bootData = LoadBlock(rawdata, BOOT_SIZE);
                    DataLoaded = true;
                }
                catch (Exception e)
                {
                    _logger.Warn("Couldn't load bitmap file from path: \"" + File + "\"", e);
                }
            }

            return DataLoaded;
        }
    }
}
