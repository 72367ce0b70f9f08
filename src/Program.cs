using CEStructures;
using Microsoft.EntityFrameworkCore;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace CyteNix
{
    public class Program
    {
        /// <summary>
        /// The live minimum log level, handed to what changes it at run time.
        /// </summary>
        public static LoggingLevelSwitch LevelSwitch { get; } = new LoggingLevelSwitch(LogEventLevel.Information);

        /// <summary>
        /// Npgsql takes the local DateTime values the code writes (DateTime.Now) as before its
        /// UTC-only change; set before any connection is made.
        /// </summary>
        static Program()
        {
            AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
        }

        public static void Main(string[] args)
        {
            IHost host = CreateHostBuilder(args).Build();
            // The schema is the EF model; it is made on the first start against an empty database.
            using (SqlDbContext context = host.Services.GetRequiredService<IDbContextFactory<SqlDbContext>>().CreateDbContext())
            {
                context.Database.EnsureCreated();
            }
            // The pages read the loaded project collections; nothing else fills them before the
            // first page does.
            using (IServiceScope scope = host.Services.CreateScope())
            {
                scope.ServiceProvider.GetRequiredService<CyteNix.Services.ProjectManager>().LoadProjectCollections().GetAwaiter().GetResult();
            }
            host.Run();
        }

        /// <summary>
        /// Serilog sets Log.Logger (read by the pages' static logging) from the "Serilog" settings,
        /// with the log context that LogUserNameMiddleware fills and the level of LevelSwitch.
        /// </summary>
        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .UseSerilog((context, configuration) => configuration
                    .ReadFrom.Configuration(context.Configuration)
                    .MinimumLevel.ControlledBy(LevelSwitch)
                    .Enrich.FromLogContext())
                .ConfigureWebHostDefaults(webBuilder => webBuilder.UseStaticWebAssets().UseStartup<Startup>());
    }
}
