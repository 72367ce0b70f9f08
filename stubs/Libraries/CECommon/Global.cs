// Stand-in for the maker's CECommon library (not served here): the Global settings, written from their callers in src/.
namespace CECommon
{
    /// <summary>
    /// Process-wide settings the program sets at start.
    /// </summary>
    public static class Global
    {
        public class Assemblies : CECommon.Assemblies
        {
        }

        public static AuthenticationTypes AuthenticationType { get; private set; }

        public static int DownloadMaxSize { get; set; }

        public static int DownloadPartSize { get; set; }

        public static bool EnableJwtViews { get; set; }

        public static ExecutingAssembly ExecutingAssembly { get; set; }

        /// <summary>
        /// ProjectGuid of the configuration a service has loaded.
        /// </summary>
        public static Guid LoadedConfigId { get; set; }

        public static void SetAuthenticationType(AuthenticationTypes authenticationType)
        {
            AuthenticationType = authenticationType;
        }
    }
}
