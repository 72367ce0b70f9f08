namespace CyteNix.Data.DocReview
{
    // Temporary: the document review view model, until the document review issue brings it in.
    public abstract class DocReviewBatchViewModel : BaseBatchViewModel
    {
        public CECommon.Settings.SettingsProfile Settings { get; set; }
    }
}

namespace CyteNix.Data.DocReview.StructureViewModels
{
    // Temporary: the document review document entry the shared documents panel tells apart, until the document review issue brings it in.
    public abstract class TreeDocumentViewModelD : CyteNix.Data.Shared.StructureViewModels.TreeDocumentViewModel
    {
        protected TreeDocumentViewModelD(CECommon.Structures.WorkflowDocument doc, BaseBatchViewModel parent, CEImport.BaseDocumentProcess docProcess, CECommon.Settings.SettingsProfile settings)
            : base(doc, parent, docProcess, settings)
        {
        }
    }
}
