// Stand-in for the maker's CEImport library (not served here): Importer, written from its callers in src/.
using CEImport.Settings;

namespace CEImport
{
    /// <summary>
    /// Runs imports for an account's settings; the portal uses it to point reports at its database.
    /// </summary>
    public class Importer
    {
        /// <summary>
        /// The portal gives no account settings (null) for reporting.
        /// </summary>
        public Importer(BaseAccountSettings accountSettings, bool isService)
        {
        }

        /// <summary>
        /// The report's query runs on this database.
        /// </summary>
        public void Reporting_SetConnectionString(Telerik.Reporting.Report report, string connectionString)
        {
            report.ConnectionString = connectionString;
        }
    }
}
