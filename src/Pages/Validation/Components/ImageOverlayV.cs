/*
 * Draws a translucent full-size layer with a large delete icon over the page image when the
 * current page is flagged for deletion or its document's state is Rejected. Otherwise, or with no
 * view model, it renders nothing.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using CyteNix.Data.Validation.ImageViewerViewModels;

namespace CyteNix.Pages.Validation.Components;

[Authorize]
public partial class ImageOverlayV : ComponentBase
{
    [Parameter]
    public ImageViewerViewModel? ImgVm { get; set; }

    /// <summary>
    /// Lets outside code request a re-render. InvokeAsync runs StateHasChanged on the component's
    /// dispatcher, and the returned task is discarded rather than awaited.
    /// </summary>
    public void NotifyStateHasChanged()
    {
        InvokeAsync(StateHasChanged);
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (ImgVm != null)
        {
            if (ImgVm.IsPageDeleteFlagged || ImgVm.Document?.DocumentState.State == CECommon.Structures.DocumentState.DocumentStates.Rejected)
            {
                __builder.AddMarkupContent(0, @"<div id=""zsoverlay"" style=""        
        width: 100%;
        height: 100%;
        z-index: 20;
        background-color: #475F7B20;
        position: absolute;
        display: flex;
        justify-content: center;
        align-items: center;""><svg style=""color: #475F7B4D; width:600px; height:600px;"" class=""icon""><use xlink:href=""#icon-deleteoverlay""></use></svg></div>");
            }
        }
    }
}
