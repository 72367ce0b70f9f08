using CEStructures;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace CyteNix.Tests
{
    /// <summary>
    /// A fresh PostgreSQL database (cytenix_&lt;guid&gt;) with the schema of the EF model for one test
    /// class, reached through the context factory Startup registers; dropped at the end.
    /// </summary>
    public sealed class DatabaseFixture : IDisposable
    {
        public DatabaseFixture()
        {
            AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
            ConnectionString = $"Host=localhost;Username=cytenix;Password=cytenix;Database=cytenix_{Guid.NewGuid():N}";
            Factory = new ServiceCollection()
                .AddDbContextFactory<SqlDbContext>(options => options.UseNpgsql(ConnectionString))
                .BuildServiceProvider()
                .GetRequiredService<IDbContextFactory<SqlDbContext>>();
            using var context = Factory.CreateDbContext();
            context.Database.EnsureCreated();
        }

        public string ConnectionString { get; }

        public IDbContextFactory<SqlDbContext> Factory { get; }

        public void Dispose()
        {
            using var context = Factory.CreateDbContext();
            context.Database.EnsureDeleted();
        }
    }
}
