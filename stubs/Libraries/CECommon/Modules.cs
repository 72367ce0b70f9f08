// Stand-in for the maker's CECommon library (not served here): the Modules enum, written from its callers in src/.
namespace CECommon
{
    /// <summary>
    /// Portal modules; role claims hold these numbers. Names that callers use for the same module share its value; Admin is 4, the number the admin pages check.
    /// </summary>
    public enum Modules
    {
        AllModules = -1,
        Login = 1,
        Zoneselection = 2,
        DisplayOverview = 3,
        OverView = DisplayOverview,
        Reporting = 6,
        Reports = Reporting,
        ReportingCustom = 5,
        Admin = 4,
        ADMIN = Admin,
        Administration = Admin,
        AuthAdmin = 7,
        UserManagement = 8,
        Dashboard = 9,
        Monitor = 10,
        Monitoring = Monitor,
        MonitorLog = 11,
        Upload = 12,
        Basespace = 13,
        Process = 14,
        DocumentReview = 15,
        DocReview = DocumentReview,
        Validation = 16,
        Activity = 17,
        Script = 18,
        Import = 19,
        Groupage = 20,
        Portal = 21,
        Common = 22,
        ManageClaims = 23,
    }
}
