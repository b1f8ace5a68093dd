/*
 * An Entity Framework Core context over the dashboard tables, created with its parameterless
 * constructor by GenericRepository for each call and by Program at startup. Each instance picks
 * SQL Server or SQLite in OnConfiguring. It reads that choice from one configuration object, built
 * the first time any instance is configured and shared afterwards. OnModelCreating puts the tables
 * in the dbo schema and wires the self-referencing trees of pages, components and menus, along
 * with their type and page-component links.
 */
using Dashboard.Backend.DAL.Entity;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System;
using File = Dashboard.Backend.DAL.Entity.File;

namespace Dashboard.Backend.DAL.Data.Services
{
    /// <summary>
    /// Created with <c>new DashboardContext()</c>, so it reads its settings itself:
    /// appsettings.json beside the program, then environment variables. DatabaseProvider is
    /// "SqlServer" (the default) or "Sqlite"; the connection string is ConnectionStrings:liveDb.
    /// </summary>
    public class DashboardContext : DbContext
    {
        /// <summary>
        /// Lazy builds the configuration once per process, so later edits to appsettings.json or
        /// the environment are not seen by new contexts.
        /// </summary>
        private static readonly Lazy<IConfiguration> Settings = new(() => new ConfigurationBuilder()
            .SetBasePath(AppContext.BaseDirectory)
            .AddJsonFile("appsettings.json", optional: true)
            .AddEnvironmentVariables()
            .Build());

        /// <summary>
        /// This constructor meets the new() constraint that GenericRepository puts on its context
        /// type.
        /// </summary>
        public DashboardContext()
        {
        }

        public DbSet<Page> PAG_PAGE { get; set; }
        public DbSet<PageType> PGT_PAGE_TYPE { get; set; }
        public DbSet<Component> COM_COMPONENT { get; set; }
        public DbSet<ComponentType> CMT_COMPONENT_TYPE { get; set; }
        public DbSet<PageComponent> PCOM_PAGE_COMPONENT { get; set; }
        public DbSet<Container> CON_CONTAINER { get; set; }
        public DbSet<Menu> MNU_MENU { get; set; }
        public DbSet<File> FL_FILE { get; set; }
        public DbSet<FileType> FLT_FILETYPE { get; set; }
        public DbSet<Setting> SET_SETTING { get; set; }
        public DbSet<Package> PACK_PACKAGE { get; set; }
        public DbSet<Log> LOG_LOG { get; set; }
        public DbSet<User> USR_USER { get; set; }
        public DbSet<OperationClaim> OC_OPERATIONCLAIMS { get; set; }
        public DbSet<UserOperationClaim> UOC_USER_OPERATIONCLAIMS { get; set; }
        public DbSet<RolePermission> ROLE_PERMISSION { get; set; }
        public DbSet<UserPermission> UPR_USER_PERMISSION { get; set; }
        public DbSet<ApiKey> API_APIKEY { get; set; }
        public DbSet<ApiKeyClaim> AKC_APIKEYCLAIM { get; set; }
        public DbSet<Form> FRM_FORM { get; set; }
        public DbSet<FormData> FDT_FORMDATA { get; set; }
        public DbSet<VRSVersion> VRS_VERSION { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Options that are already configured are left as they are.
            if (optionsBuilder.IsConfigured)
            {
                return;
            }

            var settings = Settings.Value;
            var connectionString = settings.GetConnectionString("liveDb");
            // Only the value Sqlite, in any letter case, selects SQLite; a missing or different
            // value falls through to SQL Server.
            if (string.Equals(settings["DatabaseProvider"], "Sqlite", StringComparison.OrdinalIgnoreCase))
            {
                // The stand-in for SQL Server. Foreign keys are not enforced: 0 is stored as "no
                // parent", and publish scripts insert rows in any order.
                var sqlite = new SqliteConnectionStringBuilder(connectionString) { ForeignKeys = false };
                // SqliteTSqlInterceptor is attached to every SQLite context created here.
                optionsBuilder.UseSqlite(sqlite.ToString())
                    .AddInterceptors(new SqliteTSqlInterceptor());
            }
            else
            {
                optionsBuilder.UseSqlServer(connectionString);
            }
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Tables are named like the DbSets. Relationships never cascade.
            modelBuilder.HasDefaultSchema("dbo");

            // PAG_ParentID links a page to its parent, and PageSubList holds its children.
            // PageType has no inverse collection, and PcomList gathers page-component rows by
            // PCOM_PageID.
            modelBuilder.Entity<Page>(e =>
            {
                // With NoAction, SQL Server rejects deleting a row that other rows still
                // reference, so children must be removed or repointed first.
                e.HasOne(x => x.ParentPage).WithMany(x => x.PageSubList).HasForeignKey(x => x.PAG_ParentID).OnDelete(DeleteBehavior.NoAction);
                e.HasOne(x => x.PageType).WithMany().HasForeignKey(x => x.PAG_TypeID).OnDelete(DeleteBehavior.NoAction);
                e.HasMany(x => x.PcomList).WithOne().HasForeignKey(x => x.PCOM_PageID).OnDelete(DeleteBehavior.NoAction);
            });

            // Each page-component row points at its component through PCOM_ComponentID; Component
            // has no collection of these rows.
            modelBuilder.Entity<PageComponent>()
                .HasOne(x => x.PComponent).WithMany().HasForeignKey(x => x.PCOM_ComponentID).OnDelete(DeleteBehavior.NoAction);

            modelBuilder.Entity<Component>(e =>
            {
                // SubComponents is the inverse of ParentComponent over COM_ParentID, so a
                // component's children are the rows whose COM_ParentID equals its COM_ID.
                e.HasOne(x => x.ParentComponent).WithMany(x => x.SubComponents).HasForeignKey(x => x.COM_ParentID).OnDelete(DeleteBehavior.NoAction);
                e.HasOne(x => x.ComponentType).WithMany().HasForeignKey(x => x.COM_TypeID).OnDelete(DeleteBehavior.NoAction);
            });

            // Submenus are the menus whose MNU_ParentID equals this menu's key; there is no
            // navigation back to the parent.
            modelBuilder.Entity<Menu>()
                .HasMany(x => x.SubMenus).WithOne().HasForeignKey(x => x.MNU_ParentID).OnDelete(DeleteBehavior.NoAction);
        }
    }
}
