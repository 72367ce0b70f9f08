// Stand-in for the maker's CEActClassification library (not served here): the classification settings profile, written
// from its callers in src/. A profile is a Profiles/Classification entry of a project file (format: CEImport/Settings/ProjectSettingsXml.cs):
//   <Classification Id="{guid}" Name="...">
//     <DocumentType Id="{guid}" Name="Invoice" DisplayName="..." Parent="{guid of another type}">
//       <Field Name="Amount" />
//     </DocumentType>
//   </Classification>
using System.Xml;
using CECommon.Settings;
using CECommon.Structures;
using CEActExtraction.Settings;

namespace CEActClassification.Settings
{
    public class ClassificationSettings : SettingsProfile
    {
        public List<WorkflowDocumentType> DocumentTypesAll { get; set; } = new();

        public static ClassificationSettings FromXml(XmlElement xml, Guid projectId)
        {
            return new ClassificationSettings
            {
                Id = Guid.Parse(xml.GetAttribute("Id")),
                Name = xml.GetAttribute("Name"),
                ProjectId = projectId,
                DocumentTypesAll = xml.SelectNodes("DocumentType").Cast<XmlElement>().Select(e => new WorkflowDocumentType
                {
                    Id = Guid.Parse(e.GetAttribute("Id")),
                    Name = e.GetAttribute("Name"),
                    DisplayName = e.HasAttribute("DisplayName") ? e.GetAttribute("DisplayName") : e.GetAttribute("Name"),
                    ParentId = e.HasAttribute("Parent") ? Guid.Parse(e.GetAttribute("Parent")) : default(Guid),
                    DocumentTypeFields = e.SelectNodes("Field").Cast<XmlElement>().Select(f => new DocumentTypeField { Name = f.GetAttribute("Name"), ExtractionField = new ExtractionField { Name = f.GetAttribute("Name") }, ValidationField = new CEActValidation.Settings.ValidationField { Name = f.GetAttribute("Name") } }).ToList(),
                }).ToList(),
            };
        }
    }
}

namespace CECommon.Structures
{
    public class DocumentTypeField
    {
        public string Name { get; set; }

        public ExtractionField ExtractionField { get; set; }

        public CEActValidation.Settings.ValidationField ValidationField { get; set; }
    }

    public partial class WorkflowDocumentType
    {
        public List<DocumentTypeField> DocumentTypeFields { get; set; } = new();

        public List<ExtractionField> AssignedFields { get; set; } = new();
    }
}
