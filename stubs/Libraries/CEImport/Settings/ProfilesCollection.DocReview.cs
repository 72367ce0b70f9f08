// Stand-in for the maker's CEImport library (not served here): the document review and classification profiles of the
// loaded projects, written from their callers in src/ (formats: CEActDocReview/, CEActClassification/).
using System.Xml;
using CEActDocReview.Settings;
using CEActClassification.Settings;

namespace CEImport.Settings
{
    public static partial class ProfilesCollection
    {
        public static List<DocReviewSettings> DocReviewSettingsProfiles { get; } = new();

        public static List<ClassificationSettings> ClassificationSettingsProfiles { get; } = new();

        private static void LoadDocReviewProfiles(XmlNode configuration, Guid projectId)
        {
            DocReviewSettingsProfiles.RemoveAll(p => p.ProjectId == projectId);
            DocReviewSettingsProfiles.AddRange(configuration.SelectNodes("Profiles/DocReview").Cast<XmlElement>().Select(e => DocReviewSettings.FromXml(e, projectId)));
            ClassificationSettingsProfiles.RemoveAll(p => p.ProjectId == projectId);
            ClassificationSettingsProfiles.AddRange(configuration.SelectNodes("Profiles/Classification").Cast<XmlElement>().Select(e => ClassificationSettings.FromXml(e, projectId)));
        }
    }
}
