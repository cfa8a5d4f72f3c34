/*
 * Loads update images made of tagged binary blocks and serves individual block payloads by block
 * ID. Each block is read from the file as a 32-bit ID, a 32-bit length, a 32-bit checksum and then
 * that many data bytes, and is kept as a LocalUpdateField. The file constructor reads only up to
 * the version block to fill the version text, and LoadData later rereads the whole file into the
 * same shared block list. KvmSCUpdate reuses this parsing and adds getters for its own block IDs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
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
    public class KvmMCUpdate : BaseKvmUpdate
    {
        /// <summary>
        /// Set only by the file constructor from the version block's ASCII bytes; it stays null if
        /// that read fails or the parameterless constructor is used, and Firmware then begins with
        /// " | ".
        /// </summary>
        private readonly string _version;

        /// <summary>
        /// Always null for this format; payloads are exposed through the local and remote getters
        /// and, in the SC subclass, its extra getters.
        /// </summary>
        public override ICollection<byte> GetFirmwareData()
        {
            return null;
        }

        /// <summary>
        /// One parsed block. The byte-sum checksum is computed once in the constructor, so
        /// IsDataValid does not reflect later changes to Data or Length.
        /// </summary>
        public class LocalUpdateField
        {
            public UInt32 ID { get; set; }
            public UInt32 Length { get; set; }
            public UInt32 Checksum { get; set; }
            public Byte[] Data { get; set; }

            protected UInt32 CalculatedChecksum { get; set; }
            public LocalUpdateFieldBlockType FieldID => (LocalUpdateFieldBlockType) ID;

            public LocalUpdateField(UInt32 id, UInt32 len, UInt32 checksum, Byte[] data)
            {
                ID = id;
                Length = len;
                Checksum = checksum;
                Data = data;
                CalculateChecksum();
            }

            public bool IsDataValid()
            {
                return Checksum == CalculatedChecksum;
            }

            /// <summary>
            /// Builds a little-endian value from the first Length bytes, but only when Data holds
            /// at least 4 bytes; otherwise it returns 0. For example, {0x01,0x02,0x00,0x00} with
            /// Length 4 gives 0x0201 = 513.
            /// </summary>
            public ulong GetAsUint()
            {
                var val = 0UL;
                if (Data != null && Data.Length >= 4)
                {
                    var bitShift = 0;
                    for (var i = 0UL; i < Length; i++)
                    {
                        val += (ulong) Data[i] << bitShift;
                        bitShift += 8;
                    }
                }

                return val;
            }

            /// <summary>
            /// Reads the first 4 bytes in the machine's byte order regardless of Length, and
            /// returns 0 when Data is null or shorter than 4 bytes.
            /// </summary>
            public uint GetDataAsUInt32()
            {
                if (Data != null && Data.Length >= 4)
                    return BitConverter.ToUInt32(Data, 0);
                return 0;
            }

            public ulong GetDataAsUInt64()
            {
                if (Data != null && Data.Length >= 8)
                    return BitConverter.ToUInt64(Data, 0);
                return 0;
            }


            /// <summary>
            /// Sums the bytes into a UInt32 that wraps on overflow; for example, 0x10, 0x20, 0xFF
            /// give 0x12F. If the file was truncated so that Data holds fewer than Length bytes,
            /// Data[i] throws, and ReadBlocks catches that and reports failure.
            /// </summary>
            private void CalculateChecksum()
            {
                UInt32 checksum = 0;
                for (UInt32 i = 0; i < Length; i++)
                {
                    checksum += Data[i];
                }

                CalculatedChecksum = checksum;
            }
        }

        private static readonly ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        protected readonly List<LocalUpdateField> _allDataFieldBlocks = new List<LocalUpdateField>();
        /// <summary>
        /// Serialises LoadData so that concurrent callers do not clear and refill the shared block
        /// list at the same time.
        /// </summary>
        protected readonly object _loadDataLock = new object();

        public KvmMCUpdate()
        {
            Target = UpdateTarget.MC;
        }

        /// <summary>
        /// Reads blocks only up to the version block. Any failure is logged, not thrown, so the
        /// object still exists with _version null and a possibly partial block list. DataLoaded
        /// stays false, so LoadData rereads the file from the start.
        /// </summary>
        public KvmMCUpdate(string fileName)
        {
            File = fileName;
            Target = UpdateTarget.MC;

            try
            {
                using var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                {
                    using var binReader = new BinaryReader(fileStream);
                    {
                        // Stopping here leaves the payload blocks after the version block unread
                        // until LoadData runs.
                        ReadBlocks(binReader, LocalUpdateFieldBlockType.FID_VERSION);

                        var versionField = GetFieldBlock(LocalUpdateFieldBlockType.FID_VERSION);
                        if (versionField != null && versionField.IsDataValid())
                            _version = System.Text.Encoding.ASCII.GetString(versionField.Data);
                        else
                            throw new InvalidDataException("Version Field Block not found or invalid field data (checksum)!");
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Warn("Couldn't load binary file from path: \"" + fileName + "\"", e);
            }
        }

        /// <summary>
        /// The first successful call reads every block; later calls return true without file
        /// access. A failed read leaves DataLoaded false, so the next call retries.
        /// </summary>
        public override bool LoadData()
        {
            lock (_loadDataLock)
            {
                if (!DataLoaded)
                    try
                    {
                        using (var fileStream = new FileStream(File, FileMode.Open, FileAccess.Read))
                        {
                            using (var binReader = new BinaryReader(fileStream))
                            {
                                DataLoaded = ReadBlocks(binReader);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.Warn("Couldn't load binary file from path: \"" + File + "\"", e);
                    }
            }

            return DataLoaded;
        }

        public override string Firmware => $"{_version} | {Path.GetFileName(File)}";

        public override ICollection<byte> GetLocalData()
        {
            // Returns a fresh List copy of the payload, or null when the block is absent, for
            // example before LoadData has run.
            var data = GetFieldBlock(LocalUpdateFieldBlockType.FID_MC_L256);
            if (data == null)
                return null;

            return data.Data.ToList();
        }

        public override ICollection<byte> GetRemoteData()
        {
            var data = GetFieldBlock(LocalUpdateFieldBlockType.FID_MC_R256);
            if (data == null)
                return null;

            return data.Data.ToList();
        }

        /// <summary>
        /// Returns the first block with that ID; ReadBlocks never stores a second one.
        /// </summary>
        protected LocalUpdateField GetFieldBlock(LocalUpdateFieldBlockType fieldID)
        {
            return _allDataFieldBlocks.FirstOrDefault(f => f.FieldID == fieldID);
        }

        /// <summary>
        /// Resets DataLoaded and clears the list first, so any earlier blocks are discarded.
        /// BinaryReader reads the three header values little-endian. The loop ends at the end of
        /// the stream or right after the block named by stopWhenFoundField, and in both cases
        /// returns true.
        /// </summary>
        protected bool ReadBlocks(BinaryReader reader, LocalUpdateFieldBlockType? stopWhenFoundField = null)
        {
            DataLoaded = false;
            _allDataFieldBlocks.Clear();

            var stop = false;
            while (!stop && reader.BaseStream.Position != reader.BaseStream.Length)
            {
                try
                {
                    var id = reader.ReadUInt32();
                    var len = reader.ReadUInt32();
                    var chksum = reader.ReadUInt32();
                    // A length above int.MaxValue becomes negative here, so ReadBytes throws and
                    // the read fails.
                    var data = reader.ReadBytes((int)len);
                    var field = new LocalUpdateField(id, len, chksum, data);

                    // A repeated ID keeps the first block and only logs the later one.
                    if (_allDataFieldBlocks.Any(f => f.FieldID == field.FieldID))
                    {
                        _logger.Warn($"Field list already contains a field with ID={id}!");
                    }
                    else
                        _allDataFieldBlocks.Add(field);

                    // The stop test also applies to a duplicate block with the wanted ID.
                    if (stopWhenFoundField != null && field.FieldID == stopWhenFoundField.Value)
                        stop = true;
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                    // Blocks read before the failure remain in the list.
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Each Info call is a separate log entry, so every hex byte gets its own entry, with a
        /// "\n" entry before each group of 16 bytes.
        /// </summary>
        internal void PrintAllFieldBlocks()
        {
            foreach (var field in _allDataFieldBlocks)
            {
                _logger.Info($"Field Type {field.FieldID} ({field.ID}): Length={field.Length} , " +
                             $"Checksum={field.Checksum} , DataValid={field.IsDataValid()}");

                _logger.Info("   Field Data:");
                for (var i = 0; i < field.Data.Length; i++)
                {
                    if (i % 16 == 0)
                        _logger.Info("\n");

                    _logger.Info($"{field.Data[i]:X} ");
                }

                _logger.Info("\n\n");
            }
        }
    }

    /// <summary>
    /// Reads the same block format as the MC variant, version and Firmware included.
    /// </summary>
    public class KvmSCUpdate : KvmMCUpdate
    {
        /// <summary>
        /// These getters follow the same pattern as the base getters: a copied payload, or null
        /// when the block is missing.
        /// </summary>
        public ICollection<byte> GetSoftwareData()
        {
            var data = GetFieldBlock(LocalUpdateFieldBlockType.FID_ME4K_SW_REM);
            if (data == null)
                return null;

            return data.Data.ToList();
        }

        public ICollection<byte> GetBigLocalData()
        {
            var data = GetFieldBlock(LocalUpdateFieldBlockType.FID_SC_BIG_L);
            if (data == null)
                return null;

            return data.Data.ToList();
        }

        public ICollection<byte> GetBigRemoteData()
        {
            var data = GetFieldBlock(LocalUpdateFieldBlockType.FID_SC_BIG_R);
            if (data == null)
                return null;

            return data.Data.ToList();
        }


        public KvmSCUpdate()
        {
            Target = UpdateTarget.SC;
        }

        /// <summary>
        /// The base constructor's version-only read.
        /// </summary>
        public KvmSCUpdate(string fileName) : base(fileName)
        {
            // Overrides the MC target that the base constructor set.
            Target = UpdateTarget.SC;
        }
    }
}
