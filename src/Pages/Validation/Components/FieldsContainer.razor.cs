/*
 * Authorized Blazor component that receives a fields view model and lets outside code request a
 * re-render.
 */
using CEActValidation;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using CyteNix.Data;
using CyteNix.Data.Validation;
using CyteNix.Data.Validation.FieldsViewModels;

namespace CyteNix.Pages.Validation.Components;

[Authorize]
public partial class FieldsContainer : ComponentBase
{
    [Parameter]
    public BaseFieldsViewModel FieldsViewModel { get; set; } = default!;


    protected override void OnInitialized()
    {
    }

    public async Task<bool> NotifyStateHasChanged()
    {
        // InvokeAsync runs StateHasChanged on the component's dispatcher, so it can be called from
        // outside the renderer's thread.
        await InvokeAsync(StateHasChanged);
        return true;
    }
}
