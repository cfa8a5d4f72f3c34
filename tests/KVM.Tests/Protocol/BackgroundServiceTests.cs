/*
 * Checks the hosted background services that HostedServices.Start brings up. Each test seeds
 * files, starts the host, polls with WaitFor until the expected file count appears, stops the host
 * and only then asserts. The backup test seeds three aged copies of both the settings file and the
 * database, caps both backup counts at two and sets the backup time to the current minute, so one
 * run must add a fresh pair and prune down to two of each. The firmware test seeds images of four
 * families with staggered last-access times and expects only the most recently used one of each,
 * plus an unrelated text file, to remain.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Database;
using KVM.Protocol;
using Microsoft.Extensions.Hosting;
using Xunit;
using static KVM.Tests.Protocol.ExtenderTests;

namespace KVM.Tests.Protocol
{
    /// <summary>
    /// Backup and ClearUpdateFiles on the host the start runs them on, after the start's calls
    /// below it (ClearUpdateFiles reads the extender manager); each does its work on start.
    /// </summary>
    [Collection("Network")]
    public class BackgroundServiceTests
    {
        /// <summary>
        /// The body is empty; the KvmStart argument comes from the Network collection, which these
        /// tests share with the other network test classes.
        /// </summary>
        public BackgroundServiceTests(KvmStart start)
        {
        }

        [Fact]
        public void BackupAtItsTimeCopiesDatabaseAndSettingsAndKeepsTheCount()
        {
            string backup = Path.Combine(GlobalSettings.BaseFolderPath, "Backup");
            Directory.CreateDirectory(backup);
            for (int day = 1; day <= 3; day++)
            {
                foreach (string name in new[] { "settings.xml", SwitchingManagerContext.DatabaseFileName })
                {
                    string old = Path.Combine(backup, "0" + day + ".01.2020_02_00_" + name);
                    File.WriteAllText(old, "old");
                    // Creation times of three, two and one days ago make the day 3 copy the newest
                    // seeded one, so with a limit of two and a new copy added, the day 1 and day 2
                    // copies are the ones expected to go.
                    File.SetCreationTime(old, DateTime.Now.AddDays(day - 4));
                }
            }
            GlobalSettings.Current.MaxBackupFileCountSettings = 2;
            GlobalSettings.Current.MaxBackupFileCountDatabase = 2;
            // Near the end of a minute, sleeps into the next one (at second 57 it sleeps 4 s and
            // lands at second 1), so the hour and minute taken below stay current while the
            // service runs and the copy names built from them match.
            if (DateTime.Now.Second >= 55)
                Thread.Sleep((61 - DateTime.Now.Second) * 1000);
            DateTime now = DateTime.Now;
            GlobalSettings.Current.BackupTimeHour = now.Hour;
            GlobalSettings.Current.BackupTimeMinute = now.Minute;
            GlobalSettings.Save();
            string settingsCopy = Path.Combine(backup, now.ToString("dd.MM.yyyy_HH_mm_") + "settings.xml");
            string databaseCopy = Path.Combine(backup, now.ToString("dd.MM.yyyy_HH_mm_") + SwitchingManagerContext.DatabaseFileName);

            using (IHost host = HostedServices.Start())
            {
                WaitFor(() => Directory.GetFiles(backup).Length == 4 && File.Exists(settingsCopy) && File.Exists(databaseCopy), 5000);
                host.StopAsync().Wait();
            }

            Assert.Equal(File.ReadAllBytes(GlobalSettings.GetSettingsFilePath("settings.xml")), File.ReadAllBytes(settingsCopy));
            Assert.Equal(new FileInfo(Path.Combine(GlobalSettings.BaseFolderPath, SwitchingManagerContext.DatabaseFileName)).Length,
                new FileInfo(databaseCopy).Length);
            // The key is false only for the kept old copy, and false sorts before true, so that
            // copy comes first and the new copy second.
            Assert.Equal(new[] { "03.01.2020_02_00_settings.xml", Path.GetFileName(settingsCopy) },
                Directory.GetFiles(backup, "*.xml").Select(Path.GetFileName).OrderBy(n => n != "03.01.2020_02_00_settings.xml"));
            Assert.Equal(2, Directory.GetFiles(backup, "*.db").Length);
        }

        [Fact]
        public void ClearUpdateFilesKeepsTheLastUsedImageOfEachFamily()
        {
            string firmware = Path.Combine(GlobalSettings.GetSettingsFilePath(), "firmware");
            Directory.CreateDirectory(firmware);
            string[] names = { "fl_new.bin", "fl_old.bin", "me4k_new.bin", "me4k_old.bin", "kvm_new.bmp", "kvm_old.bmp",
                "uvx_new.bin", "uvx_old.bin", "uvx_older.bin", "notes.txt" };
            foreach (string name in names)
            {
                string file = Path.Combine(firmware, name);
                File.WriteAllText(file, name);
                // The _older check comes before _old because the longer suffix also contains the
                // shorter one; every other file, notes.txt included, is one day old.
                File.SetLastAccessTime(file, DateTime.Now.AddDays(name.Contains("_older") ? -3 : name.Contains("_old") ? -2 : -1));
            }

            using (IHost host = HostedServices.Start())
            {
                WaitFor(() => Directory.GetFiles(firmware).Length == 5, 5000);
                host.StopAsync().Wait();
            }

            Assert.Equal(new[] { "fl_new.bin", "kvm_new.bmp", "me4k_new.bin", "notes.txt", "uvx_new.bin" },
                Directory.GetFiles(firmware).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
        }
    }
}
