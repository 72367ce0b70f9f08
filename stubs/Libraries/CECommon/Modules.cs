// Stand-in for the maker's CECommon library (not served here): the Modules enum, written from its callers in src/.
namespace CECommon
{
    public enum Modules
    {
        Admin = 1,
        Activity = 2,
        Script = 3,
    }
}
