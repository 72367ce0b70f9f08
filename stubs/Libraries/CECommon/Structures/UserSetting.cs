// Stand-in for the maker's CECommon library (not served here): the UserSetting entity, written from its callers in src/.
namespace CECommon.Structures
{
    /// <summary>
    /// One named setting of one user.
    /// </summary>
    public class UserSetting
    {
        public int Id { get; set; }

        public int UserId { get; set; }

        public string SettingName { get; set; }

        public string SettingValue { get; set; }
    }
}
