/*
 * Renders the page viewer's toolbar for a validation batch. Paging buttons and a page-index box
 * act on the batch's image viewer model. Zoom buttons call JavaScript canvas functions. Delete,
 * split and move buttons act on the batch's pages model. Both models are read through BatchVm on
 * every render and click, so when the batch or a sub-model is null, the related clicks do nothing.
 * Tooltip texts are looked up through the localizer by fixed resource keys on each render.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using CyteNix.Data.Shared.PagesViewModels;
using CyteNix.Data.Validation;
using CyteNix.Data.Validation.ImageViewerViewModels;
using CyteNix.Data.Validation.StructureViewModels;

namespace CyteNix.Pages.Validation.Components;

[Authorize]
public partial class ImageToolbarV : ComponentBase
{
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    /// <summary>
    /// Supplies every tooltip below. With the standard resource-based localizer, a key without a
    /// resource entry comes back as the key name itself.
    /// </summary>
    [Inject] private IStringLocalizer<ZoneSelectionBatch> L { get; set; } = default!;

    [Parameter]
    public ValidationBatchViewModel? BatchVm { get; set; }

    /// <summary>
    /// Both are computed on each access rather than stored, so a new BatchVm or replaced sub-model
    /// is picked up by the next render or click without extra wiring.
    /// </summary>
    public ImageViewerViewModel? ImgVm => BatchVm?.ImageViewerViewModel;
    public PagesViewModel? PagesVm => BatchVm?.PagesViewModel;

    /// <summary>
    /// Matches the physical key code, so both the main Enter key and the numeric-pad Enter key
    /// forward to the batch, and any other key is ignored. With no BatchVm, nothing happens.
    /// </summary>
    public void HandleBtnEnterKey(KeyboardEventArgs e)
    {
        if (e.Code == "Enter" || e.Code == "NumpadEnter")
        {
            BatchVm?.EnterKeyPressed();
        }
    }

    /// <summary>
    /// Awaits the re-render on the dispatcher before returning, so a caller can await until the
    /// toolbar has rebuilt; the result is always true.
    /// </summary>
    public async Task<bool> NotifyStateHasChanged()
    {
        await InvokeAsync(StateHasChanged);

        return true;
    }

    /// <summary>
    /// Sequence numbers are fixed literals tied to each position in the markup, which lets the
    /// renderer's diff match frames between renders. The conditional index box keeps its numbers
    /// (14 to 24) whether or not it is emitted, so when editing, numbers must not be reused or
    /// shifted.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "id", "imagetoolbar");
        __builder.OpenElement(2, "button");
        __builder.AddAttribute(3, "class", "iconbutton icongrey iconsmall");
        __builder.AddAttribute(4, "style", "margin-left: 32px;");
        // Tooltip text is resolved again on every render, so a culture change shows up on the next
        // render.
        __builder.AddAttribute(5, "title", L["Button_Page_First_ToolTip"].Value);
        __builder.AddAttribute<MouseEventArgs>(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
        {
            // ImgVm may be null here, unlike in the guarded index box below; the
            // paging buttons render regardless of whether a view model exists.
            ImgVm?.PageFirst();
        }));
        __builder.AddMarkupContent(7, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowdoubleleft\"></use></svg>");
        __builder.CloseElement();
        // Whitespace between inline buttons is emitted as literal markup, keeping the visible gap
        // between them.
        __builder.AddMarkupContent(8, "\r\n\r\n    ");
        __builder.OpenElement(9, "button");
        __builder.AddAttribute(10, "class", "iconbutton icongrey iconsmall");
        __builder.AddAttribute(11, "title", L["Button_Page_Previous_ToolTip"].Value);
        __builder.AddAttribute<MouseEventArgs>(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
        {
            ImgVm?.PagePrev();
        }));
        __builder.AddMarkupContent(13, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowleft\"></use></svg>");
        __builder.CloseElement();
        // Only the index box and page count depend on the view model; the four paging buttons
        // render either way. Inside this block ImgVm is known to be non-null, which is why
        // OnChange can take its method group with the null-forgiving operator.
        if (ImgVm != null)
        {
            __builder.OpenElement(14, "div");
            __builder.AddAttribute(15, "style", "display: inline-flex;");
            __builder.OpenComponent<Telerik.Blazor.Components.TelerikTextBox>(16);
            __builder.AddComponentParameter(17, "Class", "indexbox");
            __builder.AddComponentParameter(18, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(ImgVm?.PageIndexViewerString!));
            // The callback is bound to the ImgVm instance present at this render. If BatchVm later
            // supplies a different image viewer model, typing still reaches the old one until a
            // re-render rebuilds the callback.
            __builder.AddComponentParameter(19, "OnChange", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<object>>(EventCallback.Factory.Create<object>(this, ImgVm!.SetPageIndexViewer)));
            __builder.CloseComponent();
            __builder.AddMarkupContent(20, "<div class=\"spanindex\">/</div>");
            __builder.OpenElement(21, "div");
            __builder.AddAttribute(22, "class", "spanindex");
            __builder.AddAttribute(23, "style", "width: 45px; margin-right: -8px;");
            // The ?? 0 only applies when ImgVm is null; for example, a three-page document shows
            // the current index, a slash, then 3.
            __builder.AddContent(24, ImgVm?.PageCount ?? 0);
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.OpenElement(25, "button");
        __builder.AddAttribute(26, "class", "iconbutton icongrey iconsmall");
        __builder.AddAttribute(27, "title", L["Button_Page_Next_ToolTip"].Value);
        __builder.AddAttribute<MouseEventArgs>(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
        {
            ImgVm?.PageNext();
        }));
        __builder.AddMarkupContent(29, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowright\"></use></svg>");
        __builder.CloseElement();
        __builder.AddMarkupContent(30, "\r\n\r\n    ");
        __builder.OpenElement(31, "button");
        __builder.AddAttribute(32, "class", "iconbutton icongrey iconsmall");
        __builder.AddAttribute(33, "title", L["Button_Page_Last_ToolTip"].Value);
        __builder.AddAttribute<MouseEventArgs>(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
        {
            ImgVm?.PageLast();
        }));
        __builder.AddMarkupContent(35, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowdoubleright\"></use></svg>");
        __builder.CloseElement();
        // Empty vlgrey divs sit between the button groups: paging, zoom, delete and split, then
        // move.
        __builder.AddMarkupContent(36, "\r\n\r\n    <div class=\"vlgrey\"></div>\r\n\r\n    ");
        __builder.OpenElement(37, "button");
        __builder.AddAttribute(38, "class", "iconbutton icongrey");
        __builder.AddAttribute(39, "title", L["Button_Zoom_In_ToolTip"].Value);
        __builder.AddAttribute<MouseEventArgs>(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
        {
            // Zooming happens entirely on the client through the global canvasFunctions object,
            // and no view model state changes. If the script function is absent, the awaited call
            // throws a JSException inside the click handler.
            await JSRuntime.InvokeVoidAsync("canvasFunctions.zoomIn");
        }));
        __builder.AddMarkupContent(41, "<svg class=\"icon\"><use xlink:href=\"#icon-zoomin\"></use></svg>");
        __builder.CloseElement();
        __builder.AddMarkupContent(42, " \r\n\r\n    ");
        __builder.OpenElement(43, "button");
        __builder.AddAttribute(44, "class", "iconbutton icongrey");
        __builder.AddAttribute(45, "title", L["Button_Zoom_Out_ToolTip"].Value);
        __builder.AddAttribute<MouseEventArgs>(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
        {
            await JSRuntime.InvokeVoidAsync("canvasFunctions.zoomOut");
        }));
        __builder.AddMarkupContent(47, "<svg class=\"icon\"><use xlink:href=\"#icon-zoomout\"></use></svg>");
        __builder.CloseElement();
        __builder.AddMarkupContent(48, "\r\n\r\n    ");
        __builder.OpenElement(49, "button");
        __builder.AddAttribute(50, "class", "iconbutton icongrey");
        __builder.AddAttribute(51, "title", L["Button_Zoom_Page_ToolTip"].Value);
        __builder.AddAttribute<MouseEventArgs>(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
        {
            await JSRuntime.InvokeVoidAsync("canvasFunctions.zoomFullPage");
        }));
        __builder.AddMarkupContent(53, "<svg class=\"icon\"><use xlink:href=\"#icon-zoomfullpage\"></use></svg>");
        __builder.CloseElement();
        __builder.AddMarkupContent(54, "  \r\n\r\n    ");
        __builder.OpenElement(55, "button");
        // This id sits on the page-width button, not on the full-page one, so anything that
        // selects by this id triggers zoomPageWidth.
        __builder.AddAttribute(56, "id", "btnzoomfullpage");
        __builder.AddAttribute(57, "class", "iconbutton icongrey");
        __builder.AddAttribute(58, "title", L["Button_Zoom_Width_ToolTip"].Value);
        __builder.AddAttribute<MouseEventArgs>(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
        {
            await JSRuntime.InvokeVoidAsync("canvasFunctions.zoomPageWidth");
        }));
        __builder.AddMarkupContent(60, "<svg class=\"icon\"><use xlink:href=\"#icon-zoomwidth\"></use></svg>");
        __builder.CloseElement();
        __builder.AddMarkupContent(61, "\r\n\r\n    <div class=\"vlgrey\"></div>\r\n    \r\n    ");
        __builder.OpenElement(62, "button");
        __builder.AddAttribute(63, "class", "iconbutton icongrey");
        __builder.AddAttribute(64, "title", L["Button_Page_Delete_ToolTip"].Value);
        __builder.OpenElement(65, "svg");
        __builder.AddAttribute(66, "class", "icon");
        // The handler is attached to the svg inside the button, so only clicks that land on the
        // icon reach RemovePage.
        __builder.AddAttribute<MouseEventArgs>(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
        {
            // PagesVm may be null while BatchVm or its PagesViewModel is not set; the
            // click then does nothing.
            PagesVm?.RemovePage();
        }));
        __builder.AddMarkupContent(68, "<use xlink:href=\"#icon-delete\"></use>");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(69, "\r\n\r\n    ");
        __builder.OpenElement(70, "button");
        __builder.AddAttribute(71, "class", "iconbutton icongrey");
        __builder.AddAttribute(72, "title", L["Button_Page_SplitAndKeep_ToolTip"].Value);
        __builder.OpenElement(73, "svg");
        __builder.AddAttribute(74, "class", "icon");
        __builder.AddAttribute<MouseEventArgs>(75, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
        {
            // The boolean is the only difference between the two split buttons: false goes with
            // the SplitAndKeep tooltip, and true below goes with SplitAndClear.
            // TreeDocumentViewModelV is passed as the type argument in both cases.
            PagesVm?.SplitDocument<TreeDocumentViewModelV>(false);
        }));
        __builder.AddMarkupContent(76, "<use xlink:href=\"#icon-splitcopy\"></use>");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(77, "\r\n\r\n    ");
        __builder.OpenElement(78, "button");
        __builder.AddAttribute(79, "class", "iconbutton icongrey");
        __builder.AddAttribute(80, "title", L["Button_Page_SplitAndClear_ToolTip"].Value);
        __builder.OpenElement(81, "svg");
        __builder.AddAttribute(82, "class", "icon");
        __builder.AddAttribute<MouseEventArgs>(83, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
        {
            PagesVm?.SplitDocument<TreeDocumentViewModelV>(true);
        }));
        __builder.AddMarkupContent(84, "<use xlink:href=\"#icon-splitclear\"></use>");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(85, "    \r\n\r\n    <div class=\"vlgrey\"></div>\r\n    \r\n    ");
        __builder.OpenElement(86, "button");
        __builder.AddAttribute(87, "class", "iconbutton icongrey");
        __builder.AddAttribute(88, "title", L["Button_Page_MovePrev_ToolTip"].Value);
        __builder.OpenElement(89, "svg");
        __builder.AddAttribute(90, "class", "icon");
        // Both move icons are rotated 90 degrees clockwise. The previous-page button uses the
        // movedown symbol and the next-page button the moveup symbol.
        __builder.AddAttribute(91, "style", "transform: rotate(90deg);");
        __builder.AddAttribute<MouseEventArgs>(92, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
        {
            PagesVm?.MovePagePrev();
        }));
        __builder.AddMarkupContent(93, "<use xlink:href=\"#icon-movedown\"></use>");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(94, "\r\n\r\n    ");
        __builder.OpenElement(95, "button");
        __builder.AddAttribute(96, "class", "iconbutton icongrey");
        __builder.AddAttribute(97, "title", L["Button_Page_MoveNext_ToolTip"].Value);
        __builder.OpenElement(98, "svg");
        __builder.AddAttribute(99, "class", "icon");
        __builder.AddAttribute(100, "style", "transform: rotate(90deg);");
        __builder.AddAttribute<MouseEventArgs>(101, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
        {
            PagesVm?.MovePageNext();
        }));
        __builder.AddMarkupContent(102, "<use xlink:href=\"#icon-moveup\"></use>");
        __builder.CloseElement();
        __builder.CloseElement();
        // Closes the outer imagetoolbar div opened at the start. Every OpenElement above is paired
        // with a CloseElement, and that pairing has to stay balanced when buttons are added or
        // removed.
        __builder.CloseElement();
    }
}
