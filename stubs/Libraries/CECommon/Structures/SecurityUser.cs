// Stand-in for the maker's CECommon library (not served here): the SecurityUser entity, written from its callers in src/.
namespace CECommon.Structures
{
    public class SecurityUser
    {
        public string UserName { get; set; }
        public string Email { get; set; }
    }
}
