/*
 * Runs the program's start steps below the GUI twice on a user folder of the test's own. It checks
 * that the first run creates the settings file and both databases, and that the second run keeps a
 * changed setting and a stored scenario. Start loads the settings before it opens either database
 * context. KeepSettings puts the running settings and XDG_DATA_HOME back on dispose, so later
 * tests see the settings they had before.
 */
using System;
using System.IO;
using System.Linq;
using Database;
using KVM.Protocol;
using Xunit;

namespace KVM.Tests.Protocol
{
    /// <summary>
    /// The start's calls below the GUI, in App's order, on a user folder of the test's own.
    /// </summary>
    public class StartTests
    {
        private static void Start()
        {
            GlobalSettings.Load();
            using (var db = new SwitchingManagerContext())
            {
                // EnsureCreated builds the database and its tables only when they are missing, so
                // the second Start leaves the saved "Morning" scenario in place.
                db.Database.EnsureCreated();
            }
            using (var logDb = new LoggerContext())
            {
                logDb.Database.EnsureCreated();
            }
        }

        [Fact]
        public void FirstStartCreatesSettingsAndDatabaseAndASecondKeepsThem()
        {
            using (TestEnvironment.KeepSettings())
            {
                // A subfolder nobody has used yet makes the first Start a real first start with no
                // settings file and no databases.
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(TestEnvironment.Home, "first-start"));

                Start();

                Assert.True(File.Exists(GlobalSettings.GetSettingsFilePath("settings.xml")));
                using (var db = new SwitchingManagerContext())
                {
                    Assert.Empty(db.Scenarios);
                    db.Scenarios.Add(new Database.Model.Scenario { Name = "Morning" });
                    db.SaveChanges();
                }
                using (var logDb = new LoggerContext())
                {
                    Assert.Empty(logDb.Extenders);
                }
                GlobalSettings.Current.ExtenderTTL = 42;
                // Saving 42 and reading it back after the second Start's Load shows that Load
                // reads the existing file rather than writing fresh defaults.
                GlobalSettings.Save();

                Start();

                Assert.Equal(42, GlobalSettings.Current.ExtenderTTL);
                using (var db = new SwitchingManagerContext())
                {
                    Assert.Equal("Morning", db.Scenarios.Single().Name);
                }
            }
        }
    }
}
