/*
 * Tracks files by full path and decides whether any of a set of files was written after a given
 * time. Init passes each path to AddFileInfoFromPath, which records a resolvable path only once.
 * NeedSync resolves each path through GetFileInfo, skips paths that fail to resolve, and stops at
 * the first file that calls for a sync.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using KVM.Utilities;
using log4net;

#pragma warning disable 1573

namespace KVM.Protocol
{
    public class FileSyncHandler
    {
        #region Variables
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        private List<FileModifiedInfo> FileInfos { get; set; } = new List<FileModifiedInfo>();
        #endregion

        #region Constructor
        #endregion

        #region Load
        public void Init(List<string> paths)
        {
            foreach (var path in paths)
            {
                AddFileInfoFromPath(path);
            }
        }

        public void AddFileInfoFromPath(string path)
        {
            var info = GetFileInfo(path);

            if (info != null)
            {
                // Name stores Path.GetFullPath(path), which matches FileInfo.FullName, so the same
                // file given twice, once relative and once absolute, is added only once.
                if (FileInfos.FirstOrDefault(x => x.Name == info.FullName) == null)
                {
                    // New entries are stamped two days before now, not with the file's write time.
                    FileInfos.Add(new FileModifiedInfo()
                    {
                        Name = Path.GetFullPath(path),
                        LastModified = DateTime.Now.AddDays(-2),
                    });
                }
            }
        }
        #endregion

        #region Methods

        public bool NeedSync(string path, DateTime date)
        {
            return NeedSync(new List<string>() { path }, date);
        }

        public bool NeedSync(List<string> paths, DateTime date)
        {
            foreach (var path in paths)
            {
                var file = GetFileInfo(path);

                if (file != null)
                {
                    // DateTime.MinValue means there is no previous date, so the first resolvable
                    // path logs an error and reports a sync as needed.
                    if (date != DateTime.MinValue)
                    {
                        // The date is compared with the UTC write time, so callers should pass
                        // UTC. For example, with a date of 10:00 and a file written at 10:05 UTC,
                        // this returns true at once and skips the remaining paths.
                        if (file.LastWriteTimeUtc > date)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        Logger.Error("Passive switching manager needs update!");
                        return true;
                    }
                }
            }

            // Reached for an empty list, when no path resolves, or when no file is newer than the
            // date.
            return false;
        }

        public FileInfo GetFileInfo(string path)
        {
            try
            {
                return new FileInfo(Path.GetFullPath(path));
            }
            catch
            {
                // Any exception from resolving the path, such as a null, empty or badly formed
                // path, becomes null, and callers skip null results.
                return null;
            }
        }
        #endregion
    }
}
