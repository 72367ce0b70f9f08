/*
 * Renders the image viewer toolbar: first, previous, next and last page buttons around a page
 * index box, followed by four zoom buttons and the delete-page and split-document buttons. Page
 * navigation and the index box act on the batch's ImageViewerViewModel, delete and split act on
 * its PagesViewModel, and zoom calls canvasFunctions JavaScript through IJSRuntime without
 * touching any view model. The button lambdas look up the view models when clicked, but the index
 * box's handler is bound to the ImgVm instance present at render time. HandleBtnEnterKey and
 * NotifyStateHasChanged are public so callers can route the Enter key and force a re-render.
 */
namespace CyteNix.Pages.DocReview.Components
{
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using CyteNix.Data.DocReview.ImageViewerViewModels;
    using CyteNix.Data.DocReview.StructureViewModels;
    using Telerik.Blazor.Components;
    using System;
    using System.Threading.Tasks;
    using Microsoft.Extensions.Localization;
    using Microsoft.JSInterop;
    using CyteNix.Data.DocReview;
    using CyteNix.Data.Shared.PagesViewModels;

    [Microsoft.AspNetCore.Authorization.Authorize]
    public class ImageToolbarD : ComponentBase
    {
        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        [Inject]
        private IStringLocalizer<ZoneSelectionBatch> L { get; set; }

        /// <summary>
        /// All toolbar state comes from BatchVm. While it is null the buttons still render but do
        /// nothing, and the page index box is hidden.
        /// </summary>
        [Parameter]
        public DocReviewBatchViewModel BatchVm { get; set; }

        /// <summary>
        /// Both shortcuts yield null until BatchVm is set. The page navigation handlers below
        /// use null-conditional calls, so clicking before load does nothing.
        /// </summary>
        public ImageViewerViewModelD ImgVm => BatchVm?.ImageViewerViewModel;
        public PagesViewModel PagesVm => BatchVm?.PagesViewModel;

        /// <summary>
        /// Reacts only to the Enter and NumpadEnter key codes and ignores every other key. The call
        /// is not awaited, so the handler returns before EnterKeyPressed finishes.
        /// </summary>
        public void HandleBtnEnterKey(KeyboardEventArgs e)
        {
            if((e.Code == "Enter") || (e.Code == "NumpadEnter"))
                BatchVm?.EnterKeyPressed();         
        }



        /// <summary>
        /// Awaits the re-render scheduled through InvokeAsync and then returns true in every case,
        /// so a caller can await the completed render.
        /// </summary>
        public async Task<bool> NotifyStateHasChanged()
        {
            await InvokeAsync(StateHasChanged);
            return true;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Each integer passed to the builder is a fixed sequence number that Blazor's diffing
            // uses to match frames between renders. They must stay constant and increase in source
            // order, so a new element needs new numbers rather than ones computed at run time.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", "imagetoolbar");

            // The left margin sets this first button apart from the start of the toolbar.
            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "class", "iconbutton icongrey iconsmall");
            builder.AddAttribute(4, "style", "margin-left: 32px;");
            builder.AddAttribute(5, "title", L["Button_Page_First_ToolTip"].Value);
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ImgVm?.PageFirst(); }));
            builder.AddMarkupContent(7, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowdoubleleft\"></use></svg>");
            builder.CloseElement();
            builder.AddMarkupContent(8, "\r\n\r\n    ");

            builder.OpenElement(9, "button");
            builder.AddAttribute(10, "class", "iconbutton icongrey iconsmall");
            builder.AddAttribute(11, "title", L["Button_Page_Previous_ToolTip"].Value);
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ImgVm?.PagePrev(); }));
            builder.AddMarkupContent(13, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowleft\"></use></svg>");
            builder.CloseElement();

            // Only the index box and page count depend on ImgVm being set; the navigation buttons
            // on each side render in all cases. When ImgVm is null, frames 14 to 24 are skipped,
            // which Blazor's diff treats as a conditional region.
            if (ImgVm != null)
            {
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "style", "display: inline-flex;");
                builder.OpenComponent<TelerikTextBox>(16);
                builder.AddComponentParameter(17, "Class", "indexbox");
                // The box shows PageIndexViewerString. Telerik's OnChange fires when the user
                // presses Enter or leaves the box, not on every keystroke.
                builder.AddComponentParameter(18, "Value", ImgVm?.PageIndexViewerString);
                // The method group captures the current ImgVm instance during render and receives
                // the new text as an object.
                builder.AddComponentParameter(19, "OnChange", EventCallback.Factory.Create<object>(this, ImgVm.SetPageIndexViewer));
                builder.CloseComponent();
                builder.AddMarkupContent(20, "<div class=\"spanindex\">/</div>");
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "spanindex");
                builder.AddAttribute(23, "style", "width: 45px; margin-right: -8px;");
                // The total page count is written as plain text after the slash, in a div with a
                // fixed width.
                builder.AddContent(24, ImgVm?.PageCount ?? 0);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(25, "button");
            builder.AddAttribute(26, "class", "iconbutton icongrey iconsmall");
            builder.AddAttribute(27, "title", L["Button_Page_Next_ToolTip"].Value);
            builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ImgVm?.PageNext(); }));
            builder.AddMarkupContent(29, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowright\"></use></svg>");
            builder.CloseElement();
            builder.AddMarkupContent(30, "\r\n\r\n    ");

            builder.OpenElement(31, "button");
            builder.AddAttribute(32, "class", "iconbutton icongrey iconsmall");
            builder.AddAttribute(33, "title", L["Button_Page_Last_ToolTip"].Value);
            builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ImgVm?.PageLast(); }));
            builder.AddMarkupContent(35, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowdoubleright\"></use></svg>");
            builder.CloseElement();
            builder.AddMarkupContent(36, "\r\n\r\n    <div class=\"vlgrey\"></div>\r\n\r\n    ");

            builder.OpenElement(37, "button");
            builder.AddAttribute(38, "class", "iconbutton icongrey");
            builder.AddAttribute(39, "title", L["Button_Zoom_In_ToolTip"].Value);
            // Zooming runs entirely in the browser through canvasFunctions.zoomIn, and no view
            // model records the zoom level.
            builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await JSRuntime.InvokeVoidAsync("canvasFunctions.zoomIn")));
            builder.AddMarkupContent(41, "<svg class=\"icon\"><use xlink:href=\"#icon-zoomin\"></use></svg>");
            builder.CloseElement();
            builder.AddMarkupContent(42, " \r\n\r\n    ");

            builder.OpenElement(43, "button");
            builder.AddAttribute(44, "class", "iconbutton icongrey");
            builder.AddAttribute(45, "title", L["Button_Zoom_Out_ToolTip"].Value);
            builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await JSRuntime.InvokeVoidAsync("canvasFunctions.zoomOut")));
            builder.AddMarkupContent(47, "<svg class=\"icon\"><use xlink:href=\"#icon-zoomout\"></use></svg>");
            builder.CloseElement();
            builder.AddMarkupContent(48, "\r\n\r\n    ");

            builder.OpenElement(49, "button");
            builder.AddAttribute(50, "class", "iconbutton icongrey");
            builder.AddAttribute(51, "title", L["Button_Zoom_Page_ToolTip"].Value);
            builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await JSRuntime.InvokeVoidAsync("canvasFunctions.zoomFullPage")));
            builder.AddMarkupContent(53, "<svg class=\"icon\"><use xlink:href=\"#icon-zoomfullpage\"></use></svg>");
            builder.CloseElement();
            builder.AddMarkupContent(54, "  \r\n\r\n    ");

            // This is the only zoom button with an id, btnzoomfullpage, so script or CSS can find
            // it; clicking it calls zoomPageWidth.
            builder.OpenElement(55, "button");
            builder.AddAttribute(56, "id", "btnzoomfullpage");
            builder.AddAttribute(57, "title", L["Button_Zoom_Width_ToolTip"].Value);
            builder.AddAttribute(58, "class", "iconbutton icongrey");
            builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await JSRuntime.InvokeVoidAsync("canvasFunctions.zoomPageWidth")));
            builder.AddMarkupContent(60, "<svg class=\"icon\"><use xlink:href=\"#icon-zoomwidth\"></use></svg>");
            builder.CloseElement();
            builder.AddMarkupContent(61, "\r\n\r\n     <div class=\"vlgrey\"></div>\r\n    \r\n    ");

            builder.OpenElement(62, "button");
            builder.AddAttribute(63, "class", "iconbutton icongrey");
            builder.AddAttribute(64, "title", L["Button_Page_Delete_ToolTip"].Value);
            builder.OpenElement(65, "svg");
            builder.AddAttribute(66, "class", "icon");
            // The handler sits on the svg inside the button, not on the button itself, so only a
            // click on the icon runs RemovePage.
            builder.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { PagesVm?.RemovePage(); }));
            builder.AddMarkupContent(68, "<use xlink:href=\"#icon-delete\"></use>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(69, "\r\n\r\n    ");

            builder.OpenElement(70, "button");
            builder.AddAttribute(71, "class", "iconbutton icongrey");
            builder.AddAttribute(72, "title", L["Button_Page_SplitAndKeep_ToolTip"].Value);
            builder.OpenElement(73, "svg");
            builder.AddAttribute(74, "class", "icon");
            // Calls SplitDocument with the type argument TreeDocumentViewModelD and false.
            // According to its tooltip key this is the split-and-keep action, and as with delete
            // the handler is on the icon.
            builder.AddAttribute(75, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { PagesVm?.SplitDocument<TreeDocumentViewModelD>(false); }));
            builder.AddMarkupContent(76, "<use xlink:href=\"#icon-splitcopy\"></use>");
            builder.CloseElement();
            builder.CloseElement();

            // Closes the outer imagetoolbar div opened at frame 0.
            builder.CloseElement();
        }
    }
}
