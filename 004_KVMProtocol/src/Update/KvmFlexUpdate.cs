/*
 * Loads a flex update image: a file of consecutive blocks, each holding a 32-bit ID, a 32-bit
 * length, a 32-bit checksum and that many data bytes. The file-name constructor reads only as far
 * as the version block, to get the version text without reading the rest. LoadData later reads
 * every block into a list keyed by field ID and caches the result. The accessors return copies of
 * single blocks' data, and IsValidUpdate uses both reads to check that a file holds at least one
 * flex data block.
 */
using KVM.Protocol.Classes.Extender;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace KVM.Protocol.Update
{
    public class KvmFlexUpdate : BaseKvmUpdate
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Holds one block from the file; the checksum it carries is compared with one computed
        /// from its data when the block is built.
        /// </summary>
        public class LocalUpdateField
        {
            public uint ID { get; set; }
            public uint Length { get; set; }
            public uint Checksum { get; set; }
            public byte[] Data { get; set; }
            #region Properties
            /// <summary>
            /// ID values with no matching enum member still convert and keep their numeric value.
            /// </summary>
            public EnumCollection.LocalUpdateFieldBlockType FieldID
            {
                get
                {
                    return (EnumCollection.LocalUpdateFieldBlockType)(int)ID;
                }
            }
            protected uint CalculatedChecksum { get; set; }
            #endregion Properties
            #region Ctor
            public LocalUpdateField(uint id, uint len, uint checksum, byte[] data)
            {
                ID = id;
                Length = len;
                Checksum = checksum;
                Data = data;
                CalculateChecksum();
            }
            #endregion Ctor
            public bool IsDataValid()
            {
                return Checksum == CalculatedChecksum;
            }
            /// <summary>
            /// Builds a little-endian value from the first Length bytes; for example, data 01 02 00
            /// 00 with Length 4 gives 0x0201 = 513. Returns 0 when Data has fewer than 4 bytes.
            /// </summary>
            public ulong GetAsUint()
            {
                ulong val = 0;
                if (Data != null && Data.Length >= 4)
                {
                    int shift = 0;
                    for (int i = 0; i < Length; i++)
                    {
                        val += (ulong)Data[i] << shift;
                        shift += 8;
                    }
                
                }
                return val;
            }

            /// <summary>
            /// Reads the first four bytes in the platform's byte order; 0 comes back both for short
            /// data and for a stored zero.
            /// </summary>
            public uint GetDataAsUInt32()
            {
                if (Data != null && Data.Length >= 4)
                {
                    return BitConverter.ToUInt32(Data, 0);
                }
                return 0;
            }
            public ulong GetDataAsUInt64()
            {
                if (Data != null && Data.Length >= 8)
                {
                    return BitConverter.ToUInt64(Data, 0);
                }
                return 0;
            }
            /// <summary>
            /// Sums the first Length bytes into a uint, wrapping on overflow; bytes 01 02 FF give
            /// 258. If Data is shorter than Length, as when the file ends early, indexing throws
            /// and the block is never built.
            /// </summary>
            private void CalculateChecksum()
            {
                uint checksum = 0;
                for (uint i = 0; i < Length; i++)
                {
                    checksum += Data[i];
                }
                CalculatedChecksum = checksum;
            }
        }
        /// <summary>
        /// Holds at most one block per field ID.
        /// </summary>
        private readonly List<LocalUpdateField> _allDataFieldBlocks = new List<LocalUpdateField>();
        private readonly string _version;
        public byte[] Version { get; set; }
        public override string Firmware
        {
            get
            {
                return $"{_version} | {Path.GetFileName(File)}";
            }
        }

        public KvmFlexUpdate()
        {
            Target = UpdateTarget.Flex;
        }
        /// <summary>
        /// Only the version block is read here. DataLoaded is left false, so a later LoadData
        /// rereads the whole file. Load errors, including a missing or bad version block, are
        /// logged rather than thrown, which leaves the version text null. Version still holds the
        /// raw block bytes when their checksum fails.
        /// </summary>
        public KvmFlexUpdate(string fileName)
        {
            File = fileName;
            Target = UpdateTarget.Flex;
            try
            {
                using FileStream f = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                using BinaryReader reader = new BinaryReader(f);
                ReadBlocks(reader, EnumCollection.LocalUpdateFieldBlockType.FID_VERSION);
                var blockVersion = GetFieldBlock(EnumCollection.LocalUpdateFieldBlockType.FID_VERSION);
                Version = blockVersion?.Data;
                if (blockVersion != null && blockVersion.IsDataValid())
                {
                    _version = Encoding.ASCII.GetString(blockVersion.Data);
                }
                else
                {
                    throw new InvalidDataException("Version Field Block not found or invalid field data (checksum)!");
                }
            }
            catch (Exception e)
            {
                _logger.Warn($"Couldn't load binary file from path: \"{fileName}\"", e);
            }
        }

        /// <summary>
        /// A file passes if it loads fully and contains at least one of the DR, DL, SL or SR
        /// blocks; the block returned by GetFirmwareData is not required.
        /// </summary>
        public static bool IsValidUpdate(string TestFile)
        {
            KvmFlexUpdate testUpdate = new KvmFlexUpdate(TestFile);
            if (!testUpdate.LoadData())
            {
                return false;
            }
            if (testUpdate.GetFieldBlock(EnumCollection.LocalUpdateFieldBlockType.FID_FLEX_DR) == null &&
                testUpdate.GetFieldBlock(EnumCollection.LocalUpdateFieldBlockType.FID_FLEX_DL) == null &&
                testUpdate.GetFieldBlock(EnumCollection.LocalUpdateFieldBlockType.FID_FLEX_SL) == null &&
                testUpdate.GetFieldBlock(EnumCollection.LocalUpdateFieldBlockType.FID_FLEX_SR) == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each accessor returns a new list copied from the block's data, or null when the file has
        /// no such block.
        /// </summary>
        public override ICollection<byte> GetLocalData()
        {
            var block = GetFieldBlock(EnumCollection.LocalUpdateFieldBlockType.FID_FLEX_DL);
            if (block == null) return null;
            return block.Data.ToList();
        }
        public override ICollection<byte> GetRemoteData()
        {
            var block = GetFieldBlock(EnumCollection.LocalUpdateFieldBlockType.FID_FLEX_DR);
            if (block == null) return null;
            return block.Data.ToList();
        }
        public ICollection<byte> GetLocalDataSingle()
        {
            var block = GetFieldBlock(EnumCollection.LocalUpdateFieldBlockType.FID_FLEX_SL);
            if (block == null) return null;
            return block.Data.ToList();
        }
        public ICollection<byte> GetRemoteDataSingle()
        {
            var block = GetFieldBlock(EnumCollection.LocalUpdateFieldBlockType.FID_FLEX_SR);
            if (block == null) return null;
            return block.Data.ToList();
        }

        public override ICollection<byte> GetFirmwareData()
        {
            var block = GetFieldBlock(EnumCollection.LocalUpdateFieldBlockType.FID_FLEX_C);
            if (block == null) return null;
            return block.Data.ToList();
        }

        #region LoadData
        private LocalUpdateField GetFieldBlock(EnumCollection.LocalUpdateFieldBlockType fieldID)
        {
            return _allDataFieldBlocks.FirstOrDefault(f => f.FieldID == fieldID);
        }
        private readonly object _loadDataLock = new object();
        /// <summary>
        /// The lock keeps concurrent callers from clearing and filling the block list at the same
        /// time. After one success, the cached result is returned without touching the file; after
        /// a failure, DataLoaded stays false and the next call tries again.
        /// </summary>
        public override bool LoadData()
        {
            lock (_loadDataLock)
            {
                if (!DataLoaded)
                    try
                    {
                        using FileStream f = new FileStream(File, FileMode.Open, FileAccess.Read);
                        using BinaryReader reader = new BinaryReader(f);
                        DataLoaded = ReadBlocks(reader);
                    }
                    catch (Exception e)
                    {
                        _logger.Warn($"Couldn't load binary file from path: \"{File}\"", e);
                    }
                return DataLoaded;
            }
        }
        /// <summary>
        /// Reads blocks until the end of the stream or, if stopWhenFoundField is given, until a
        /// block with that ID has been read. A truncated header or body, or a length of 2^31 or
        /// more, throws inside the loop and makes the method return false while keeping the blocks
        /// read before it. Checksums are not checked here.
        /// </summary>
        private bool ReadBlocks(BinaryReader reader, EnumCollection.LocalUpdateFieldBlockType? stopWhenFoundField = null)
        {
            DataLoaded = false;
            _allDataFieldBlocks.Clear();
            bool stopReading = false;
            while (!stopReading && reader.BaseStream.Position != reader.BaseStream.Length)
            {
                try
                {
                    uint id = reader.ReadUInt32();
                    uint len = reader.ReadUInt32();
                    uint checksum = reader.ReadUInt32();
                    byte[] data = reader.ReadBytes((int)len);

                    LocalUpdateField field = new LocalUpdateField(id, len, checksum, data);

                    // Duplicates are matched by field ID; the first block is kept, and each later
                    // one is logged and dropped.
                    if (_allDataFieldBlocks.Any(f => f.FieldID == field.FieldID))
                    {
                        _logger.Warn($"Field list already contains a field with ID={id}!");
                    }
                    else
                    {
                        _allDataFieldBlocks.Add(field);
                    }
                    if (stopWhenFoundField.HasValue && field.FieldID == stopWhenFoundField.Value)
                    {
                        stopReading = true;
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                    return false;
                }
            }
            return true;
        }
        #endregion LoadData

        #region Logging and Debugging

        /// <summary>
        /// Writes each byte as its own log entry in unpadded hex, with a newline entry before every
        /// 16 bytes, so one block produces many log lines.
        /// </summary>
        internal void PrintAllFieldBlocks()
        {
            foreach (var field in _allDataFieldBlocks)
            {
                _logger.Info($"Field Type {field.FieldID} ({field.ID}): Length={field.Length} , " +
                    $"Checksum={field.Checksum} , DataValid={field.IsDataValid()}");
                _logger.Info($"   Field Data:");
                for (int i = 0; i < field.Data.Length; i++)
                {
                    if (i % 16 == 0)
                    {
                        _logger.Info("\n");
                    }
                    _logger.Info($"{field.Data[i]:X} ");
                }
                _logger.Info("\n\n");
            }
        }

        #endregion LoggingandDebugging
    }
}
