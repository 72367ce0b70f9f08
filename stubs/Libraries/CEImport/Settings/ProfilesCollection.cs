// Stand-in for the maker's CEImport library (not served here): ProfilesCollection and the Workflow profile, written from their callers in src/.
// Reads the Profiles/Workflow entries of a project file (format: ProjectSettingsXml.cs).
using System.Xml;

namespace CEImport.Settings
{
    public class Workflow : ProjectSetting
    {
    }

    /// <summary>
    /// The profiles of every loaded project.
    /// </summary>
    public static partial class ProfilesCollection
    {
        /// <summary>
        /// Null until the first project is loaded.
        /// </summary>
        public static List<Workflow> WorkflowProfiles { get; set; }

        /// <summary>
        /// Loads the project's workflow profiles; without append, those of other projects are dropped.
        /// loadExtProfiles, forDesigner and readOnly are not used: this stand-in has no shared or extension profiles.
        /// </summary>
        public static void LoadContentSettingsFromXml(XmlNode configuration, bool loadExtProfiles, bool append, Guid projectId, bool forDesigner, bool readOnly)
        {
            WorkflowProfiles ??= new List<Workflow>();
            ProjectSettingsXml.Load(WorkflowProfiles, configuration, "Profiles/Workflow", append, projectId);
            LoadValidationProfiles(configuration, append, projectId);
            LoadDocReviewProfiles(configuration, projectId);
            LoadZoneSelectionProfiles(configuration, append, projectId);
        }
    }
}
