// Stand-in for the maker's CECommon library (not served here): the ClaimTypesGeneral enum, written from its callers in src/.
namespace CECommon
{
    /// <summary>
    /// General rights ("other actions") a role grants; role claims hold these numbers, -1 for all.
    /// </summary>
    public enum ClaimTypesGeneral
    {
        AllActions = -1,
        PortalAdmin = 1,
        ValidationProperties = 2,
        CanChangeDocuments = 3,
        Delete = 4,
        MoveToError = 5,
        Reject = 6,
        TrainingEnabled = 7,
        TrainingChanges = 8,
        ValSettings = 9,
        TrainFields = 10,
        ShowAdminButtons = 11,
        AllowManageLibraries = 12,
        AdminViewConfigurations = 13,
        ScriptManageTables = 14,
        AllowOverrideBatchOpenRequirements = 15,
        ReturnAbleFilesInOverview = 32,
        ShowQueuedProcessFromOtherUser = 17,
        ViewAllUsers = 18,
    }
}
