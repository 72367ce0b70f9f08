// Stand-in for the maker's CECommon library (not served here): the ClaimTypesGeneral enum, written from its callers in src/.
namespace CECommon
{
    public enum ClaimTypesGeneral
    {
        AllowManageLibraries = 1,
        AdminViewConfigurations = 2,
        ScriptManageTables = 3,
    }
}
