// Stand-in for the maker's CEImport library (not served here): the members of BaseDocumentProcess the document review
// screen uses, written from their callers in src/.
using CECommon.Structures;

namespace CEImport
{
    public partial class BaseDocumentProcess
    {
        /// <summary>
        /// The classification profiles the batch went through.
        /// </summary>
        public List<Guid> ProcessedClassificationIds { get; set; } = new();

        /// <summary>
        /// The document types a reviewer may give a document, with their fields.
        /// </summary>
        public List<WorkflowDocumentType> AssignableDocumentTypes { get; set; } = new();

        /// <summary>
        /// The folder of the batch's page images.
        /// </summary>
        public string ExternalActivityImagesPath { get; set; }
    }
}
