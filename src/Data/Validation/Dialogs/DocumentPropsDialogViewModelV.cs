/*
 * Holds an editable note, a chosen document type and the list of types to choose from, plus two
 * callbacks that are kept internal so only this assembly can invoke them.
 */
namespace CyteNix.Data.Validation.Dialogs
{
    public class DocumentPropsDialogViewModelV
    {
        public DocumentPropsDialogViewModelV(string note, string documentType, List<string> documentTypes,Action closeAction,Action mergeWithPreviousAction)
        {
            Note = note;
            DocumentType = documentType;
            DocumentTypes = documentTypes;
            CloseAction = closeAction;
            MergeWithPreviousAction = mergeWithPreviousAction;
        }

        public string Note { get; set; }
        public string DocumentType { get; set; }
        public List<string> DocumentTypes { get; set; }
        internal Action CloseAction { get; set; }
        internal Action MergeWithPreviousAction { get; set; }
    }
}
