using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Migrations.History;
using Model.Entities;

namespace Model.Concrete
{
    /// <summary>
    /// The program's MySQL database (connection string "EFDbContext"); the tables come from
    /// db/schema.sql, so no initializer runs.
    /// </summary>
    public class EFDbContext : DbContext
    {
        static EFDbContext()
        {
            Database.SetInitializer<EFDbContext>(null);
        }

        public EFDbContext() : base("name=EFDbContext")
        {
        }

        public DbSet<Empresa> Empresas { get; set; }
        public DbSet<Configuracion> Configuraciones { get; set; }
        public DbSet<Imagen> Imagenes { get; set; }
        public DbSet<User> Users { get; set; }
        public DbSet<Log> Logs { get; set; }
        public DbSet<RegistroHistorial> RegistrosHistorial { get; set; }
    }

    /// <summary>
    /// The migration history table with a key short enough for MySQL's index limit.
    /// </summary>
    public class MySqlHistoryContext : HistoryContext
    {
        public MySqlHistoryContext(DbConnection existingConnection, string defaultSchema)
            : base(existingConnection, defaultSchema)
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            modelBuilder.Entity<HistoryRow>().Property(h => h.MigrationId).HasMaxLength(100).IsRequired();
            modelBuilder.Entity<HistoryRow>().Property(h => h.ContextKey).HasMaxLength(200).IsRequired();
        }
    }
}
