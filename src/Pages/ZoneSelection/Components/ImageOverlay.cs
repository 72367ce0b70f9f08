/*
 * Renders a full-size translucent overlay with a centred delete icon over the zone-selection image
 * when the page is flagged for deletion or its document is exported, and renders nothing
 * otherwise.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using static CECommon.Structures.DocumentState;

namespace CyteNix.Pages.ZoneSelection.Components
{
    [Authorize]
    public class ImageOverlay : ImageOverlayModel
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // The null-conditional leaves the overlay out when ImgVm or its Document is missing,
            // before either state check reads them.
            if (ImgVm?.Document != null)
            {
                if (ImgVm.IsPageDeleteFlagged || ImgVm.Document.DocumentState.State == DocumentStates.Exported)
                {
      __builder.AddMarkupContent(0, "<div id=\"zsoverlay\" style=\"        \r\n        width: 100%;\r\n        height: 100%;\r\n        z-index: 8;\r\n        background-color: #475F7B20;\r\n        position: absolute;\r\n        display: flex;\r\n        justify-content: center;\r\n        align-items: center;\"><svg style=\"color: #475F7B4D; width:600px; height:600px;\" class=\"icon\"><use xlink:href=\"#icon-deleteoverlay\"></use></svg></div>");
                }
            }
        }
    }
}
