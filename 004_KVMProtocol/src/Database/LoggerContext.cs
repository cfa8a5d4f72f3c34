using System.IO;
using KVM.Protocol;
using Microsoft.EntityFrameworkCore;

namespace Database
{
    /// <summary>
    /// The extender log, in a SQLite file of its own beside the manager's database.
    /// </summary>
    public class LoggerContext : DbContext
    {
        public const string DatabaseFileName = "switching_manager_log.db";

        public DbSet<Model.Logger.Extender> Extenders { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            if (!optionsBuilder.IsConfigured)
            {
                optionsBuilder.UseSqlite("Data Source=" + Path.Combine(GlobalSettings.BaseFolderPath, DatabaseFileName));
            }
        }
    }
}
