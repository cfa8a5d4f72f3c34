/*
 * Reads a UVX update file laid out as a sequence of field blocks, each with a 32-bit ID, a 32-bit
 * length, a 32-bit checksum and then that many data bytes. The constructor scans blocks only until
 * the version block is found, so that the version string is ready without parsing the whole file.
 * LoadData later rereads the file from the start and keeps every block. The local and remote data
 * accessors and IsValidUVXUpdate look up blocks by ID in the shared block list. Each block's
 * checksum is the plain sum of its data bytes and is checked against the stored value on request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using KVM.Protocol.EnumCollection;
using log4net;

namespace KVM.Protocol.Update
{
    public class KvmUVXUpdate : BaseKvmUpdate
    {
        private static readonly ILog _logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Blocks in file order, at most one per ID. ReadBlocks clears it before each read, so the
        /// partial list built by the constructor is replaced when LoadData runs.
        /// </summary>
        private readonly List<LocalUpdateField> _allDataFieldBlocks = new List<LocalUpdateField>();

        private readonly string _uvxVersion;

        /// <summary>
        /// Serializes LoadData so that two callers can't read the file into the shared block list
        /// at the same time.
        /// </summary>
        private readonly object _loadDataLock = new object();

        private byte[] _version;

        /// <summary>
        /// One parsed block. ID, Length and Checksum come straight from the file header, and Data
        /// holds the bytes that followed the header.
        /// </summary>
        public class LocalUpdateField
        {
            public uint ID { get; set; }
            public uint Length { get; set; }
            public uint Checksum { get; set; }
            public byte[] Data { get; set; }
            protected uint CalculatedChecksum { get; set; }

            public LocalUpdateField(uint id, uint len, uint checksum, byte[] data)
            {
                ID = id;
                Length = len;
                Checksum = checksum;
                Data = data;
                // The checksum is computed once, here, so assigning Data later does not change the
                // result of IsDataValid.
                CalculateChecksum();
            }

            public LocalUpdateFieldBlockType FieldID => (LocalUpdateFieldBlockType)ID;

            public bool IsDataValid()
            {
                return (Checksum == CalculatedChecksum);
            }

            /// <summary>
            /// Builds a little-endian integer from the first Length bytes. For example, Data {0x01,
            /// 0x02, 0x00, 0x00} with Length 4 gives 0x0201, which is 513. It returns 0 when Data
            /// is null or shorter than 4 bytes.
            /// </summary>
            public UInt64 GetAsUint()
            {
                UInt64 num = 0;
                if (Data != null && Data.Length >= 4)
                {
                    int shift = 0;
                    for (long i = 0; i < Length; ++i)
                    {
                        num += (UInt64)(Data[i]) << shift;
                        shift += 8;
                    }
                }
                return num;
            }
            public UInt32 GetDataAsUInt32()
            {
                if (Data != null && Data.Length >= 4)
                {
                    return BitConverter.ToUInt32(Data, 0);
                }
                return 0;
            }
            public UInt64 GetDataAsUInt64()
            {
                if (Data != null && Data.Length >= 8)
                {
                    return BitConverter.ToUInt64(Data, 0);
                }
                return 0;
            }
            /// <summary>
            /// Sums the data bytes as unsigned values. For example, data {1, 2, 3} gives 6, which
            /// must equal the stored Checksum for IsDataValid to return true.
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
        /// Always null for this update type, so only the four local and remote blocks count as
        /// payload.
        /// </summary>
        public override ICollection<byte> GetFirmwareData()
        {
            return null;
        }

        public override ICollection<byte> GetLocalData()
        {
            var block = GetFieldBlock(LocalUpdateFieldBlockType.FID_UVX_L128);
            return block?.Data;
        }

        public override ICollection<byte> GetRemoteData()
        {
            var block = GetFieldBlock(LocalUpdateFieldBlockType.FID_UVX_R128);
            return block?.Data;
        }

        public ICollection<byte> LocalData256
        {
            get
            {
                var block = GetFieldBlock(LocalUpdateFieldBlockType.FID_UVX_L256);
                return block?.Data;
            }
        }

        public ICollection<byte> RemoteData256
        {
            get
            {
                var block = GetFieldBlock(LocalUpdateFieldBlockType.FID_UVX_R256);
                return block?.Data;
            }
        }

        /// <summary>
        /// Builds a throwaway instance, parses the whole file, and accepts the file only if parsing
        /// succeeds and at least one of the four local or remote data blocks is present.
        /// </summary>
        public static bool IsValidUVXUpdate(string TestFile)
        {
            var testUpdate = new KvmUVXUpdate(TestFile);
            if (!testUpdate.LoadData())
            {
                return false;
            }

            if ((testUpdate.GetRemoteData() == null) && (testUpdate.GetLocalData() == null) && (testUpdate.RemoteData256 == null) && (testUpdate.LocalData256 == null))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Any failure here, such as a missing file, a read error or a missing or corrupt version
        /// block, is only logged. The object is still created, with _uvxVersion left null.
        /// </summary>
        public KvmUVXUpdate(string fileName)
        {
            File = fileName;
            Target = UpdateTarget.UVX;
            try
            {
                using (var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    using (var reader = new BinaryReader(fileStream))
                    {

                        // Stops reading as soon as the version block has been read, leaving the
                        // rest of the file unparsed until LoadData is called.
                        ReadBlocks(reader, LocalUpdateFieldBlockType.FID_VERSION);

                        var fieldBlock = GetFieldBlock(LocalUpdateFieldBlockType.FID_VERSION);
                        // Version is set from the raw block even before its checksum is checked,
                        // so it can hold data whose checksum failed.
                        Version = fieldBlock?.Data;
                        if ((fieldBlock != null) && (fieldBlock.IsDataValid()))
                        {
                            _uvxVersion = Encoding.ASCII.GetString(fieldBlock.Data);
                        }
                        else
                        {
                            // Caught by the catch below and logged, so the caller never sees this
                            // exception.
                            throw new InvalidDataException("Version Field Block not found or invalid field data (checksum)!");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Warn("Couldn't load binary file from path: \"" + fileName + "\"", ex);
            }
        }

        /// <summary>
        /// Once DataLoaded is true, later calls return at once without touching the file. After a
        /// failed load the file is read again on the next call.
        /// </summary>
        public override bool LoadData()
        {
            lock (_loadDataLock)
            {
                if (DataLoaded) return DataLoaded;
                try
                {
                    using (var fileStream = new FileStream(File, FileMode.Open, FileAccess.Read))
                    {
                        using (var reader = new BinaryReader(fileStream))
                        {
                            DataLoaded = ReadBlocks(reader);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Warn("Couldn't load binary file from path: \"" + File + "\"", ex);
                }
            }
            return DataLoaded;
        }

        public LocalUpdateField GetFieldBlock(LocalUpdateFieldBlockType fieldID)
        {
            // Returns null when no block has this ID. Because duplicates are never added, the
            // match is the first such block in the file.
            return _allDataFieldBlocks.FirstOrDefault(f => f.FieldID == fieldID);
        }

        /// <summary>
        /// Reads header-and-data blocks until the end of the stream or, when stopWhenFoundField is
        /// given, until that block has been read. It returns false as soon as any read or parse
        /// step throws, keeping the blocks read before the failure.
        /// </summary>
        private bool ReadBlocks(BinaryReader reader, LocalUpdateFieldBlockType? stopWhenFoundField = null)
        {
            DataLoaded = false;
           
            _allDataFieldBlocks.Clear();
            var foundRequiredField = false;
            while ((!foundRequiredField) && (reader.BaseStream.Position != reader.BaseStream.Length))
            {

                try
                {
                    var id = reader.ReadUInt32();
                    var length = reader.ReadUInt32();
                    var checksum = reader.ReadUInt32();
                    // The 32-bit length is cast to int for ReadBytes, so the block's data is read
                    // with that signed length.
                    var data = reader.ReadBytes((int)length);

                    LocalUpdateField block = new LocalUpdateField(id, length, checksum, data);

                    // When an ID repeats, the first block wins. Later blocks with that ID are
                    // logged and dropped, but reading goes on.
                    if (_allDataFieldBlocks.Any(f => f.FieldID == block.FieldID) == false)
                    {
                        _allDataFieldBlocks.Add(block);
                    }
                    else
                    {
                        _logger.Warn($"Field list already contains a field with ID={id}!");
                    }
                    if ((stopWhenFoundField != null) && (block.FieldID == stopWhenFoundField))
                    {
                        foundRequiredField = true;
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Shown as the version text and the file name, separated by " | ". The version part is
        /// empty when the constructor failed.
        /// </summary>
        public override string Firmware => $"{_uvxVersion} | {Path.GetFileName(File)}";

        public byte[] Version
        {
            get => _version;
            set => _version = value;
        }

        /// <summary>
        /// Logs each block's header and its checksum check, then a hex dump with a line break
        /// before every 16 bytes. Each byte goes to its own log call.
        /// </summary>
        internal void PrintAllFieldBlocks()
        {
            foreach (var block in _allDataFieldBlocks)
            {
                _logger.Info($"Field Type {block.FieldID} ({block.ID}): Length={block.Length} , " +
                      $"Checksum={block.Checksum} , DataValid={block.IsDataValid()}");

                _logger.Info("   Field Data:");
                for (int j = 0; j < block.Data.Length; j++)
                {
                    if (j % 16 == 0)
                    {
                        _logger.Info("\n");
                    }
                    _logger.Info($"{block.Data[j]:X} ");
                }
                _logger.Info("\n\n");
            }
        }
    }
}
