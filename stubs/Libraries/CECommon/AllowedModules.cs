// Stand-in for the maker's CECommon library (not served here): the AllowedModules enum, written from its callers in src/.
namespace CECommon
{
    /// <summary>
    /// Module numbers under the names the departments page checks; each shares its Modules value.
    /// </summary>
    public enum AllowedModules
    {
        administration = Modules.Admin,
        admin_users_editing = Modules.UserManagement,
    }
}
