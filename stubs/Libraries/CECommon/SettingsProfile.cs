// Stand-in for the maker's CECommon library (not served here): SettingsProfile, the base of an activity's settings profile, written from its callers in src/.
namespace CECommon.Settings
{
    public class SettingsProfile
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// ProjectGuid of the project whose file holds the profile.
        /// </summary>
        public Guid ProjectId { get; set; }
    }
}
