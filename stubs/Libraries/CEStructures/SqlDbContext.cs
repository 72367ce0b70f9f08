// Stand-in for the maker's CEStructures library (not served here): the EF Core SqlDbContext, written from its callers in src/.
using CECommon.Structures;
using Microsoft.EntityFrameworkCore;

namespace CEStructures
{
    /// <summary>
    /// The portal's database; the schema is this model.
    /// </summary>
    public class SqlDbContext : DbContext
    {
        public SqlDbContext(DbContextOptions<SqlDbContext> options) : base(options)
        {
        }

        public DbSet<SecurityUser> SecurityUsers { get; set; }
        public DbSet<SecurityGroup> SecurityGroups { get; set; }
        public DbSet<SecurityRole> SecurityRoles { get; set; }
        public DbSet<SecurityRoleClaim> SecurityRoleClaims { get; set; }
        public DbSet<UserSetting> UserSettings { get; set; }
        public DbSet<Projects> Projects { get; set; }
        public DbSet<Accounts> Accounts { get; set; }
        public DbSet<Workflows> Workflows { get; set; }
        public DbSet<Services> Services { get; set; }
        public DbSet<Tenants> Tenants { get; set; }
        public DbSet<ExternalSystems> ExternalSystems { get; set; }
        public DbSet<ImportedObject> ImportedObjects { get; set; }
        public DbSet<Process> Processes { get; set; }
        public DbSet<ProcessStep> ProcessSteps { get; set; }
        public DbSet<StatsProcess> StatsProcesses { get; set; }
        public DbSet<StatsProcessStep> StatsProcessSteps { get; set; }
        public DbSet<ExtInfo> ExtInfos { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<SecurityUserRole>().HasKey(p => new { p.UserId, p.RoleId });
            modelBuilder.Entity<SecurityGroupRole>().HasKey(p => new { p.GroupId, p.RoleId });
            // A role's claims go with the role.
            modelBuilder.Entity<SecurityRole>().HasMany(p => p.Claims).WithOne(p => p.Role).IsRequired();
            // The callers of the service list read each service's activated project (its log folder).
            modelBuilder.Entity<CECommon.Structures.Services>().Navigation(p => p.ActivatedProject).AutoInclude();
        }
    }
}
