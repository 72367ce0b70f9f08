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
