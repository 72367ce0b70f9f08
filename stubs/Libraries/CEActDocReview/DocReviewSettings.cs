// Stand-in for the maker's CEActDocReview library (not served here): the document review settings profile, written from
// its callers in src/. A profile is a Profiles/DocReview entry of a project file (format: CEImport/Settings/ProjectSettingsXml.cs):
//   <DocReview Id="{guid}" Name="..." CloseBatchDialogLogic="Automatic|WithPopup|WithPopupAccept" DocumentCaption1="..." DocumentCaption2="..." DocumentCaption3="...">
//     <Field Name="Classification.Invoice" Assignable="true" />
//   </DocReview>
// An assignable field names (by its last part) a document type the reviewer may give a document.
using System.Xml;
using CECommon.Settings;
using CECommon.Structures;

namespace CEActDocReview.Settings
{
    public enum CloseBatchDialogLogic
    {
        Automatic,
        WithPopup,
        WithPopupAccept,
    }

    public class DocReviewField
    {
        public string Name { get; set; }

        public bool IsAssignable { get; set; }

        public string NameLastPart => Name.Split('.').Last();
    }

    public class DocReviewSettings : SettingsProfile
    {
        public CloseBatchDialogLogic CloseBatchDialogLogic { get; set; }

        public string DocumentCaption1 { get; set; }

        public string DocumentCaption2 { get; set; }

        public string DocumentCaption3 { get; set; }

        public List<DocReviewField> DocReviewFields { get; set; } = new();

        /// <summary>
        /// A document passes review once the reviewer confirmed it and none of its fields is invalid.
        /// </summary>
        public bool ValidateDoc(WorkflowDocument document)
        {
            document.IsDocReviewValid = document.ExtractionResults.Results.All(p => p.Alternatives.All(a => a.IsValidationRuleValid != false));
            return document.IsDocReviewConfirmed && document.IsDocReviewValid == true;
        }

        public static DocReviewSettings FromXml(XmlElement xml, Guid projectId)
        {
            string Text(string name) => xml.HasAttribute(name) ? xml.GetAttribute(name) : null;
            return new DocReviewSettings
            {
                Id = Guid.Parse(xml.GetAttribute("Id")),
                Name = xml.GetAttribute("Name"),
                ProjectId = projectId,
                CloseBatchDialogLogic = Enum.Parse<CloseBatchDialogLogic>(Text("CloseBatchDialogLogic") ?? "WithPopup"),
                DocumentCaption1 = Text("DocumentCaption1"),
                DocumentCaption2 = Text("DocumentCaption2"),
                DocumentCaption3 = Text("DocumentCaption3"),
                DocReviewFields = xml.SelectNodes("Field").Cast<XmlElement>().Select(e => new DocReviewField { Name = e.GetAttribute("Name"), IsAssignable = e.GetAttribute("Assignable") == "true" }).ToList(),
            };
        }
    }
}
