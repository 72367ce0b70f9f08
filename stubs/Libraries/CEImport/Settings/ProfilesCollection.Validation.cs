// Stand-in for the maker's CEImport library (not served here): the validation settings profiles of the loaded
// projects, written from their callers in src/. Reads the Profiles/Validation entries of a project file (format:
// CEActValidation/ValidationSettings.cs).
using System.Xml;
using CECommon.Settings;
using CEActValidation.Settings;

namespace CEImport.Settings
{
    public static partial class ProfilesCollection
    {
        public static List<ValidationSettings> ValidationSettingsProfiles { get; } = new();

        /// <summary>
        /// The profile of the project (configId) with the id, null when there is none.
        /// </summary>
        public static T GetProfile<T>(List<T> profiles, Guid configId, Guid profileId) where T : SettingsProfile
        {
            return profiles.FirstOrDefault(p => p.ProjectId == configId && p.Id == profileId);
        }

        private static void LoadValidationProfiles(XmlNode configuration, bool append, Guid projectId)
        {
            if (!append)
            {
                ValidationSettingsProfiles.Clear();
            }
            ValidationSettingsProfiles.RemoveAll(p => p.ProjectId == projectId);
            ValidationSettingsProfiles.AddRange(configuration.SelectNodes("Profiles/Validation").Cast<XmlElement>().Select(e => ValidationSettings.FromXml(e, projectId)));
        }
    }
}
