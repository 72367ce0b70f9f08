// Stand-in for the maker's CEActValidation library (not served here): the validation rule and field formatter collections, written from their callers in src/.
// Reads the ValidationRules/ValidationRule and FieldFormatters/FieldFormatter entries of a project file (format: CEImport/Settings/ProjectSettingsXml.cs).
using System.Xml;
using CEImport.Settings;

namespace CEActValidation.Settings
{
    public static class ValidationRulesCollection
    {
        public static List<ProjectSetting> ValidationRules { get; } = new();

        /// <summary>
        /// Without append, the entries of other projects are dropped. forDesigner is not used here.
        /// </summary>
        public static void LoadFromXml(XmlNode configuration, bool append, Guid projectId, bool forDesigner)
        {
            ProjectSettingsXml.Load(ValidationRules, configuration, "ValidationRules/ValidationRule", append, projectId);
        }
    }

    public static class FieldFormattersCollection
    {
        public static List<ProjectSetting> FieldFormatters { get; } = new();

        /// <summary>
        /// Without append, the entries of other projects are dropped. forDesigner is not used here.
        /// </summary>
        public static void LoadFromXml(XmlNode configuration, bool append, Guid projectId, bool forDesigner)
        {
            ProjectSettingsXml.Load(FieldFormatters, configuration, "FieldFormatters/FieldFormatter", append, projectId);
        }
    }
}
