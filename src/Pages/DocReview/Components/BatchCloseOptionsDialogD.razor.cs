/*
 * Dialog component that records the user's batch close choice on the view model passed in by its
 * parent.
 */
using CyteNix.Data;
using CyteNix.Data.DocReview;
using CyteNix.Data.DocReview.Dialogs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Authorization;

namespace CyteNix.Pages.DocReview.Components;

[Authorize]
public partial class BatchCloseOptionsDialogD : ComponentBase
{
    [Parameter] public DocReviewBatchViewModel ViewModel { get; set; }

    [Inject] private IStringLocalizer<ZoneSelectionBatch> L { get; set; }

    private void SelectionChanged(ChangeEventArgs args)
    {
        // The event value must be a numeric string: text throws FormatException, and a number
        // matching no BatchCloseOptions member is still cast without error.
        ViewModel.BatchCloseOptionsDialogVm.Option = (BatchCloseOptions)(int.Parse(args.Value.ToString()));
    }
}
