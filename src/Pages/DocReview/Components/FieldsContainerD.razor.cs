/*
 * Authorized component showing a fields view model, with a hook that lets outside code request a
 * re-render.
 */
using CyteNix.Data;
using CyteNix.Data.Validation.FieldsViewModels;
using CyteNix.Pages.Validation.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Authorization;

namespace CyteNix.Pages.DocReview.Components;

[Authorize]
public partial class FieldsContainerD : ComponentBase
{
    [Parameter] public BaseFieldsViewModel FieldsViewModel { get; set; }

    public void NotifyStateHasChanged()
    {
        // InvokeAsync runs StateHasChanged on the component's dispatcher, so callers on other
        // threads can use it; the returned task is not awaited.
        InvokeAsync(StateHasChanged);
    }
}
