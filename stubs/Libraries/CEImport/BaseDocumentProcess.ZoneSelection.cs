// Stand-in for the maker's CEImport library (not served here): the documents of a batch as zone selection lists
// them, written from their callers in src/.
using CECommon.Structures;
using Newtonsoft.Json;

namespace CEImport
{
    public partial class BaseDocumentProcess
    {
        /// <summary>
        /// Every document, removed ones included (callers leave those out).
        /// </summary>
        [JsonIgnore]
        public List<WorkflowDocument> CurrentExportDocumentsZoneSelection => Attachments;
    }
}
