/*
 * Draws an absolutely positioned overlay with a large delete icon over the image viewer when the
 * current page is flagged for deletion or the document is in the ProblemSolving state. Otherwise
 * it renders nothing. NotifyStateHasChanged lets outside code ask for a re-render.
 */
using Microsoft.AspNetCore.Components;
namespace CyteNix.Pages.DocReview.Components
{
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Components.Rendering;
    using CyteNix.Data.DocReview;
    using CyteNix.Data.DocReview.ImageViewerViewModels;

    [Microsoft.AspNetCore.Authorization.Authorize]
    public class ImageOverlayD : ComponentBase
    {
        [Parameter]
        public ImageViewerViewModelD ImgVm { get; set; }

        /// <summary>
        /// Schedules the re-render through InvokeAsync so that callers on other threads can use it;
        /// the returned task is not awaited.
        /// </summary>
        public void NotifyStateHasChanged()
        {
            InvokeAsync(StateHasChanged);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (ImgVm == null)
                return;

            // The null-conditional makes problemSolving false when no document is loaded.
            var problemSolving = ImgVm.Document?.DocumentState.State == CECommon.Structures.DocumentState.DocumentStates.ProblemSolving;
            if (ImgVm.IsPageDeleteFlagged || problemSolving)
            {
                builder.AddMarkupContent(0, "<div id=\"zsoverlay\" style=\"        \r\n        width: 100%;\r\n        height: 100%;\r\n        z-index: 20;\r\n        background-color: #475F7B20;\r\n        position: absolute;\r\n        display: flex;\r\n        justify-content: center;\r\n        align-items: center;\"><svg style=\"color: #475F7B4D; width:600px; height:600px;\" class=\"icon\"><use xlink:href=\"#icon-deleteoverlay\"></use></svg></div>");
            }
        }


    }



}
