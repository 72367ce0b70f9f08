// Stand-in for the maker's CEImport library (not served here): the zone selection settings profiles of the loaded
// projects, written from their callers in src/. Reads the Profiles/ZoneSelection entries of a project file (format:
// CEActZoneSelection/ZoneSelectionSettings.cs).
using System.Xml;
using CEActZoneSelection.Settings;

namespace CEImport.Settings
{
    public static partial class ProfilesCollection
    {
        public static List<ZoneSelectionSettings> ZoneSelectionSettingsProfiles { get; } = new();

        private static void LoadZoneSelectionProfiles(XmlNode configuration, bool append, Guid projectId)
        {
            if (!append)
            {
                ZoneSelectionSettingsProfiles.Clear();
            }
            ZoneSelectionSettingsProfiles.RemoveAll(p => p.ProjectId == projectId);
            ZoneSelectionSettingsProfiles.AddRange(configuration.SelectNodes("Profiles/ZoneSelection").Cast<XmlElement>().Select(e => ZoneSelectionSettings.FromXml(e, projectId)));
        }
    }
}
