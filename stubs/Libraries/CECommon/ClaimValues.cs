// Stand-in for the maker's CECommon library (not served here): the claim values callers name as ProjectClaims.All, GeneralClaims.X, ..., written from their callers in src/.
namespace CECommon
{
    public static class ProjectClaims
    {
        public const int All = -1;
    }

    public static class AccountClaims
    {
        public const int All = -1;
    }

    public static class WorkflowClaims
    {
        public const int All = -1;
    }

    public static class GeneralClaims
    {
        public const ClaimTypesGeneral All = ClaimTypesGeneral.AllActions;
        public const ClaimTypesGeneral AdministratorAccess = ClaimTypesGeneral.PortalAdmin;
        public const ClaimTypesGeneral UserMonitorExportDownload = ClaimTypesGeneral.ReturnAbleFilesInOverview;
    }
}
