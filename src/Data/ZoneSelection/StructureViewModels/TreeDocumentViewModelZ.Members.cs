using CECommon.Settings;
using CECommon.Structures;
using CEImport;
using CyteNix.Data.Shared.StructureViewModels;

namespace CyteNix.Data.ZoneSelection.StructureViewModels
{
    /// <summary>
    /// The members of the shared document entry that the zone selection entry lacked.
    /// </summary>
    public partial class TreeDocumentViewModelZ
    {
        /// <summary>
        /// A zone selection document's one property is its name.
        /// </summary>
        protected internal override void ShowDocumentProps()
        {
            RenameDocument();
        }

        protected override TreeDocumentViewModel CreateTreeDocument(WorkflowDocument doc, BaseBatchViewModel parent, BaseDocumentProcess docProcess, SettingsProfile settings)
        {
            return new TreeDocumentViewModelZ(doc, (ZoneSelectionBatchViewModel)parent, docProcess);
        }
    }
}
