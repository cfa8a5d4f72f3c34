/*
 * Runs as a hosted background service that copies the database file and the settings file from the
 * base folder into its Backup subfolder, then prunes that subfolder. Every 50 seconds the loop
 * asks CheckIfBackupNeeded. A backup happens at once when the Backup folder does not exist yet;
 * otherwise it happens only when the hour and minute of the clock equal the configured backup
 * time. BackupFiles runs before DeleteOldFiles, so the folder exists when pruning counts files,
 * and the fresh copy counts toward the configured limits.
 */
using log4net;
using Microsoft.Extensions.Hosting;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace KVM.Protocol
{
    public class Backup : BackgroundService
    {
        private static readonly ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The database name differs only in letter case between Linux and other platforms, and
        /// Linux file systems treat names as case-sensitive, so the spelling must match the file on
        /// disk.
        /// </summary>
        private static string databaseFileName = RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? "switching_manager.db" : "switching_Manager.db";
        private static string settingsFileName = "settings.xml";

        /// <summary>
        /// These static paths are read from GlobalSettings.BaseFolderPath once, when the type is
        /// initialized, so later changes to that setting are not seen.
        /// </summary>
        private static string sourcePath = GlobalSettings.BaseFolderPath;
        private static string backupPath = Path.Combine(GlobalSettings.BaseFolderPath, "Backup");

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                if (CheckIfBackupNeeded())
                {
                    BackupFiles();
                    DeleteOldFiles();
                }
                // The delay is under a minute, so the configured minute is normally seen once or
                // twice, e.g. checks at 12:30:05 and 12:30:55. Both runs produce the same
                // minute-stamped names, and the overwrite flag in BackupFiles lets the second copy
                // replace the first. Cancelling the token ends the delay with an
                // OperationCanceledException, which stops the service.
                await Task.Delay(TimeSpan.FromMilliseconds(50000), stoppingToken);
            }
        }

        private string sourceFileDatabase = Path.Combine(sourcePath, databaseFileName);
        private string sourceFileSettings = Path.Combine(sourcePath, settingsFileName);

        /// <summary>
        /// Returns true whenever the Backup folder is missing, so the first run on a new
        /// installation backs up at once regardless of the configured time. Otherwise both hour and
        /// minute must match local time.
        /// </summary>
        private bool CheckIfBackupNeeded()
        {
            if (Directory.Exists(backupPath))
            {
                if (GlobalSettings.Current.BackupTimeHour == DateTime.Now.Hour)
                {
                    if (GlobalSettings.Current.BackupTimeMinute == DateTime.Now.Minute)
                    {
                        return true;
                    }
                }
            }
            else
            {
                return true;
            }
            return false;
        }

        private void BackupFiles()
        {
            // Names carry a day.month.year_hour_minute_ prefix, so copies made within the same
            // minute share a name. DateTime.Now is read separately for each name, so across a
            // minute boundary the two files can get different stamps.
            String backupFileDatabase = Path.Combine(backupPath, DateTime.Now.ToString("dd.MM.yyyy_HH_mm_") + databaseFileName);
            String backupFileSettings = Path.Combine(backupPath, DateTime.Now.ToString("dd.MM.yyyy_HH_mm_") + settingsFileName);

            Directory.CreateDirectory(backupPath);
            try
            {
                // If the database copy throws, the settings copy is skipped, and the error is only
                // logged.
                File.Copy(sourceFileDatabase, backupFileDatabase, true);
                File.Copy(sourceFileSettings, backupFileSettings, true);
            }
            catch (Exception ex)
            {
                _logger.Error("Backup copy exception");
                _logger.Error(ex);

            }
        }

        private void DeleteOldFiles()
        {
            try
            {
                // Each pass deletes the file with the oldest creation time until the count is
                // within the limit; e.g. with a limit of 5 and 7 settings copies, two passes
                // delete the two oldest. Settings (*.xml) and database (*.db) copies are limited
                // separately.
                while (Directory.GetFiles(backupPath, "*.xml").Length > GlobalSettings.Current.MaxBackupFileCountSettings)
                {
                    try
                    {
                        File.Delete(new DirectoryInfo(backupPath)
                            .GetFileSystemInfos("*.xml")
                            .OrderBy(fi => fi.CreationTimeUtc)
                            .First()
                            .FullName);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("Error while deleting settings file");
                        _logger.Error(ex);
                        // Leaving the loop on a failed delete keeps a file that cannot be removed
                        // from being retried forever.
                        break;
                    }
                }
                while (Directory.GetFiles(backupPath, "*.db").Length > GlobalSettings.Current.MaxBackupFileCountDatabase)
                {
                    try
                    {
                        File.Delete(new DirectoryInfo(backupPath)
                            .GetFileSystemInfos("*.db")
                            .OrderBy(fi => fi.CreationTimeUtc)
                            .First()
                            .FullName);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("Error while deleting database file");
                        _logger.Error(ex);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when listing the folder fails. Nothing is rethrown, so the service loop
                // carries on.
                _logger.Error("Error while deleting old files");
                _logger.Error(ex);
            }
        }
    }

}
