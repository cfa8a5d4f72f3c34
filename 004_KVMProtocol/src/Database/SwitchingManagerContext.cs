/*
 * Sets up the manager's EF Core model over SQLite in GlobalSettings.BaseFolderPath, with a file
 * name chosen per platform. It joins users, groups, extenders and favorites many-to-many.
 * Scenarios, multihead groups and both monitor configurations own their child rows through
 * cascading one-to-many links.
 */
using System.IO;
using System.Runtime.InteropServices;
using Database.Model;
using KVM.Protocol;
using Microsoft.EntityFrameworkCore;

namespace Database
{
    /// <summary>
    /// The manager's database: a SQLite file in the settings folder, named as Backup copies it.
    /// </summary>
    public class SwitchingManagerContext : DbContext
    {
        /// <summary>
        /// On Linux the name is all lower case; elsewhere it has a capital M, so the file names
        /// differ between platforms.
        /// </summary>
        public static string DatabaseFileName => RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? "switching_manager.db" : "switching_Manager.db";

        public DbSet<User> Users { get; set; }
        public DbSet<Group> Groups { get; set; }
        public DbSet<Extender> Extenders { get; set; }
        public DbSet<FavoriteExtender> FavoriteExtenders { get; set; }
        public DbSet<FavoriteScenario> FavoriteScenarios { get; set; }
        public DbSet<Scenario> Scenarios { get; set; }
        public DbSet<Connection> Connections { get; set; }
        public DbSet<MultiheadGroup> MultiheadGroups { get; set; }
        public DbSet<ExtenderIndex> ExtenderIndexes { get; set; }
        public DbSet<MouseGlideSwitchConfiguration> MouseGlideSwitchConfigurations { get; set; }
        public DbSet<VirtualMonitor> VirtualMonitors { get; set; }
        public DbSet<ScalableVirtualMonitorConfiguration> ScalableVirtualMonitorConfigurations { get; set; }
        public DbSet<ScalableMonitor> ScalableMonitor { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Options given from outside, such as another connection string, take priority over
            // the default file.
            if (!optionsBuilder.IsConfigured)
            {
                optionsBuilder.UseSqlite("Data Source=" + Path.Combine(GlobalSettings.BaseFolderPath, DatabaseFileName));
            }
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Extender keys are the extenders' own ids, so the database never generates them and
            // each insert needs Id set.
            modelBuilder.Entity<Extender>().Property(e => e.Id).ValueGeneratedNever();
            modelBuilder.Entity<User>().HasMany(u => u.Groups).WithMany(g => g.Users);
            modelBuilder.Entity<Group>().HasMany(g => g.Extenders).WithMany(e => e.Groups);
            // WithMany() without an argument: Extender has no navigation back to the users it is
            // directly granted to, unlike its Groups.
            modelBuilder.Entity<User>().HasMany(u => u.Extenders).WithMany();
            modelBuilder.Entity<User>().HasMany(u => u.FavoriteExtenders).WithMany(f => f.User);
            modelBuilder.Entity<User>().HasMany(u => u.FavoriteScenarios).WithMany(f => f.User);
            // Deleting a parent here removes its children, so callers need not delete them first.
            modelBuilder.Entity<Scenario>().HasMany(s => s.Connections).WithOne(c => c.Scenario).OnDelete(DeleteBehavior.Cascade);
            modelBuilder.Entity<MultiheadGroup>().HasMany(m => m.ExtenderIndices).WithOne(i => i.MultiheadGroup).OnDelete(DeleteBehavior.Cascade);
            modelBuilder.Entity<MouseGlideSwitchConfiguration>().HasMany(m => m.VirtualMonitors).WithOne(v => v.MouseGlideSwitchConfiguration).OnDelete(DeleteBehavior.Cascade);
            modelBuilder.Entity<ScalableVirtualMonitorConfiguration>().HasMany(s => s.ScalableMonitors).WithOne(m => m.ScalableVirtualMonitorConfiguration).OnDelete(DeleteBehavior.Cascade);
        }
    }
}
