using Telerik.Blazor.Components.Common;

namespace CyteNix.Pages
{
    // Temporary: the zone-selection page is a localizer type of the layout's components; this
    // empty type stands until the issue that brings that page in.
    public class ZoneSelectionBatch : BaseComponent
    {
    }
}

namespace CyteNix.Pages.Components
{
    // Temporary: the shared documents panel of the batch screens, until the overview issue brings it in.
    public class DocumentsContainer : Microsoft.AspNetCore.Components.ComponentBase
    {
        [Microsoft.AspNetCore.Components.Parameter]
        public CyteNix.Data.BaseBatchViewModel ViewModel { get; set; }

        public async Task<bool> NotifyStateHasChanged()
        {
            await InvokeAsync(StateHasChanged);
            return true;
        }
    }
}

namespace CyteNix.Data.DocReview
{
    // Temporary: the document review view model, until the document review issue brings it in.
    public abstract class DocReviewBatchViewModel : BaseBatchViewModel
    {
        public CECommon.Settings.SettingsProfile Settings { get; set; }
    }
}

namespace CyteNix.Data.ZoneSelection.StructureViewModels
{
    // Temporary: the zone selection document entry, until the zone selection issue brings it in.
    public abstract class TreeDocumentViewModelZ : CyteNix.Data.Shared.StructureViewModels.TreeDocumentViewModel
    {
        protected TreeDocumentViewModelZ(CECommon.Structures.WorkflowDocument doc, BaseBatchViewModel parent, CEImport.BaseDocumentProcess docProcess, CECommon.Settings.SettingsProfile settings)
            : base(doc, parent, docProcess, settings)
        {
        }
    }
}
