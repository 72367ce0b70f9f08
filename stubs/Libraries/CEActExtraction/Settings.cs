// Stand-in for the maker's CEActExtraction library (not served here): the database and locator settings collections, written from their callers in src/.
// Reads the Databases/Database and Locators/Locator entries of a project file (format: CEImport/Settings/ProjectSettingsXml.cs).
using System.Xml;
using CEImport.Settings;

namespace CEActExtraction.Settings
{
    public static class DatabasesCollection
    {
        public static List<ProjectSetting> Databases { get; } = new();

        /// <summary>
        /// Without append, the entries of other projects are dropped. forDesigner is not used here.
        /// </summary>
        public static void LoadFromXml(XmlNode configuration, bool append, Guid projectId, bool forDesigner)
        {
            ProjectSettingsXml.Load(Databases, configuration, "Databases/Database", append, projectId);
        }
    }

    public static class LocatorsCollection
    {
        public static List<ProjectSetting> Locators { get; } = new();

        /// <summary>
        /// Without append, the entries of other projects are dropped. forDesigner is not used here.
        /// </summary>
        public static void LoadFromXml(XmlNode configuration, bool append, Guid projectId, bool forDesigner)
        {
            ProjectSettingsXml.Load(Locators, configuration, "Locators/Locator", append, projectId);
        }
    }
}
