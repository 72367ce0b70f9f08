/*
 * Renders the zone-selection image toolbar by writing the Blazor render tree directly instead of
 * through Razor markup. Page navigation buttons and the page index box call into the ImgVm view
 * model, and the zoom buttons call browser-side canvasFunctions through JS interop. A second group
 * of controls is added only when ImgVm exists and its document state is the enum default: a
 * content-search toggle on BatchVm, zone-line nudges, page delete and rotation, and a pair of
 * confirm/unconfirm toggles. Every handler changes ImgVm or BatchVm, and the next render reads
 * those same properties back to set classes, titles and disabled flags. The sequence numbers stay
 * fixed and distinct so Blazor's diffing can match frames between renders.
 */
using System;
using Telerik.Blazor.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using CECommon.Structures;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;

namespace CyteNix.Pages.ZoneSelection.Components
{
    [Authorize]
    public class ImageToolbarZ : ImageToolbarModelZ
    {
        /// <summary>
        /// Used only by the four zoom buttons, which call canvasFunctions on the client and change
        /// no C# state.
        /// </summary>
        [Inject]
        IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Tooltips are resolved through this localizer on every render, so a culture change shows
        /// up on the next render.
        /// </summary>
        [Inject]
        IStringLocalizer<ZoneSelectionBatch> L { get; set; }

        /// <summary>
        /// Builds one container div holding navigation, page index, zoom and, when allowed, the
        /// editing controls. Every OpenElement or OpenComponent is paired with a CloseElement or
        /// CloseComponent before the outer div is closed at the end.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The outer div is closed by the final CloseElement, after every optional branch has
            // closed its own elements.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", "imagetoolbar");

            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "class", "iconbutton icongrey iconsmall");
            builder.AddAttribute(4, "style", "margin-left: 32px;");
            builder.AddAttribute(5, "title", L["Button_Page_First_ToolTip"].Value);
            // The null-conditional call makes a click before ImgVm is assigned do nothing instead
            // of throwing.
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ImgVm?.PageFirst(); }));
            builder.AddMarkupContent(7, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowdoubleleft\"></use></svg>");
            builder.CloseElement();
            // Whitespace text nodes between inline buttons show up as visible gaps, so they are
            // kept as markup content.
            builder.AddMarkupContent(8, "\r\n\r\n    ");

            builder.OpenElement(9, "button");
            builder.AddAttribute(10, "class", "iconbutton icongrey iconsmall");
            builder.AddAttribute(11, "title", L["Button_Page_Previous_ToolTip"].Value);
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ImgVm?.PagePrev(); }));
            builder.AddMarkupContent(13, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowleft\"></use></svg>");
            builder.CloseElement();

            // The page index box and page count render only when a view model exists, so the two
            // arrows sit side by side when ImgVm is null.
            if (ImgVm != null)
            {
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "style", "display: inline-flex;");
                builder.OpenComponent<TelerikTextBox>(16);
                builder.AddComponentParameter(17, "Class", "indexbox");
                // The value is passed one way: the box shows PageIndexViewerString, and edits
                // return only through OnChange.
                builder.AddComponentParameter(18, "Value", ImgVm?.PageIndexViewerString);
                // The delegate is bound to the ImgVm instance present at render time, and the
                // surrounding null check keeps it from being created on a null target, which would
                // throw. Telerik's TextBox raises OnChange on commit, such as blur or Enter,
                // rather than on every keystroke.
                builder.AddComponentParameter(19, "OnChange", EventCallback.Factory.Create<object>(this, new Action<object>(ImgVm.SetPageIndexViewer)));
                builder.CloseComponent();
                builder.AddMarkupContent(20, "<div class=\"spanindex\">/</div>");
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "spanindex");
                builder.AddAttribute(23, "style", "width: 45px; margin-right: -8px;");
                // Falls back to 0 when PageCount yields null, so the "/ count" label always has
                // content.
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
            // Emits a vertical separator between the navigation group and the zoom group.
            builder.AddMarkupContent(36, "\r\n\r\n    <div class=\"vlgrey\"></div>\r\n\r\n    ");

            builder.OpenElement(37, "button");
            builder.AddAttribute(38, "class", "iconbutton icongrey");
            builder.AddAttribute(39, "title", L["Button_Zoom_In_ToolTip"].Value);
            // Each zoom handler awaits the interop call, so an exception thrown by the client
            // function surfaces through the event callback.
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

            builder.OpenElement(55, "button");
            builder.AddAttribute(56, "id", "btnzoomfullpage");
            builder.AddAttribute(57, "class", "iconbutton icongrey");
            builder.AddAttribute(58, "title", L["Button_Zoom_Width_ToolTip"].Value);
            builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await JSRuntime.InvokeVoidAsync("canvasFunctions.zoomPageWidth")));
            builder.AddMarkupContent(60, "<svg class=\"icon\"><use xlink:href=\"#icon-zoomwidth\"></use></svg>");
            builder.CloseElement();

            // The editing controls appear only when the document's state equals the enum's default
            // (zero) value; any other state hides everything from here to the confirm buttons.
            if (ImgVm != null && ImgVm.Document.DocumentState.State == default(DocumentState.DocumentStates))
            {
                builder.OpenElement(61, "button");
                // The toggle shows the checked style while ContentSearchVisibility is false and
                // grey while it is true.
                builder.AddAttribute(62, "class", "iconbuttontoggle " + (!BatchVm.ContentSearchVisibility ? "iconchecked" : "icongrey"));
                // Blazor omits a boolean attribute when its value is false and renders it when
                // true, so these buttons become disabled only while the page is flagged for
                // deletion.
                builder.AddAttribute(63, "disabled", ImgVm.IsPageDeleteFlagged);
                builder.AddAttribute(64, "title", L["Button_Zoom_Area_ToolTip"].Value);
                // Keydown's browser default is suppressed and the key is passed to
                // HandleBtnEnterKey, so the default key activation of the focused button does not
                // fire the click on its own.
                builder.AddEventPreventDefaultAttribute(65, "onkeydown", true);
                builder.AddAttribute(66, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleBtnEnterKey));
                // Flips the flag on BatchVm rather than ImgVm, so the change is seen by everything
                // bound to the batch view model.
                builder.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { BatchVm.ContentSearchVisibility = !BatchVm.ContentSearchVisibility; }));
                builder.AddMarkupContent(68, "<svg class=\"icon\"><use xlink:href=\"#icon-zoomtofocus\"></use></svg>");
                builder.CloseElement();
                builder.AddMarkupContent(69, "<div class=\"vlgrey\"></div>");

                builder.OpenElement(70, "button");
                builder.AddAttribute(71, "class", "iconbutton icongrey");
                builder.AddAttribute(72, "title", L["Button_Box_DecreaseTop_ToolTip"].Value);
                builder.AddAttribute(73, "disabled", ImgVm.IsPageDeleteFlagged);
                // The first argument is 1 for the two buttons whose tooltips concern the top and 0
                // for the two height buttons; the second is the step sign, for example (1, -1) for
                // DecreaseTop and (0, 1) for IncreaseHeight.
                builder.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ImgVm.UpdateAllZoneLines(1, -1); }));
                builder.AddMarkupContent(75, "<svg class=\"icon\"><use xlink:href=\"#icon-zonesup\"></use></svg>");
                builder.CloseElement();
                builder.AddMarkupContent(76, "\r\n        ");

                builder.OpenElement(77, "button");
                builder.AddAttribute(78, "class", "iconbutton icongrey");
                builder.AddAttribute(79, "title", L["Button_Box_IncreaseTop_ToolTip"].Value);
                builder.AddAttribute(80, "disabled", ImgVm.IsPageDeleteFlagged);
                builder.AddAttribute(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ImgVm.UpdateAllZoneLines(1, 1); }));
                builder.AddMarkupContent(82, "<svg class=\"icon\"><use xlink:href=\"#icon-zonesdown\"></use></svg>");
                builder.CloseElement();
                builder.AddMarkupContent(83, "\r\n        ");

                builder.OpenElement(84, "button");
                builder.AddAttribute(85, "class", "iconbutton icongrey");
                builder.AddAttribute(86, "title", L["Button_Box_IncreaseHeight_ToolTip"].Value);
                builder.AddAttribute(87, "disabled", ImgVm.IsPageDeleteFlagged);
                builder.AddAttribute(88, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ImgVm.UpdateAllZoneLines(0, 1); }));
                builder.AddMarkupContent(89, "<svg class=\"icon\"><use xlink:href=\"#icon-zonesgrow\"></use></svg>");
                builder.CloseElement();
                builder.AddMarkupContent(90, "\r\n        ");

                builder.OpenElement(91, "button");
                builder.AddAttribute(92, "class", "iconbutton icongrey");
                builder.AddAttribute(93, "title", L["Button_Box_DecreaseHeight_ToolTip"].Value);
                builder.AddAttribute(94, "disabled", ImgVm.IsPageDeleteFlagged);
                builder.AddAttribute(95, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ImgVm.UpdateAllZoneLines(0, -1); }));
                builder.AddMarkupContent(96, "<svg class=\"icon\"><use xlink:href=\"#icon-zonesshrink\"></use></svg>");
                builder.CloseElement();
                builder.AddMarkupContent(97, "<div class=\"vlgrey\"></div>");

                // The delete toggle renders only when PageDeleteVisibility is true, but the rotate
                // and confirm buttons after it render either way.
                if (ImgVm.PageDeleteVisibility)
                {
                    builder.OpenElement(98, "button");
                    builder.AddAttribute(99, "class", "iconbuttontoggle icongrey");
                    // Disabled when CanDeletePage is false, while the zone buttons above are
                    // disabled by the delete flag itself.
                    builder.AddAttribute(100, "disabled", !ImgVm.CanDeletePage);
                    // Picks the undo tooltip while the page is flagged, so the same button reads
                    // as delete or restore.
                    builder.AddAttribute(101, "title", (ImgVm.IsPageDeleteFlagged ? L["Button_Page_Delete_Undo_ToolTip"] : L["Button_Page_Delete_ToolTip"]).Value);
                    builder.AddEventPreventDefaultAttribute(102, "onkeydown", true);
                    builder.AddAttribute(103, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleBtnEnterKey));
                    // Toggling this flag also changes the disabled state of the zone buttons and
                    // content-search toggle on the next render.
                    builder.AddAttribute(104, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => { ImgVm.IsPageDeleteFlagged = !ImgVm.IsPageDeleteFlagged; }));
                    builder.OpenElement(105, "svg");
                    builder.AddAttribute(106, "class", "icon");
                    // The two icon variants use separate sequence numbers, so the diff treats a
                    // flag change as swapping one frame for another.
                    if (ImgVm.IsPageDeleteFlagged)
                        builder.AddMarkupContent(107, "<use xlink:href=\"#icon-deleterestore\"></use>");
                    else
                        builder.AddMarkupContent(108, "<use xlink:href=\"#icon-delete\"></use>");
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.OpenElement(109, "button");
                builder.AddAttribute(110, "class", "iconbutton icongrey");
                builder.AddAttribute(111, "title", L["Button_Page_RotateLeft_ToolTip"].Value);
                builder.AddAttribute(112, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
                {
                    // Rotation is asked for in degrees: 270 here for left and 90 below for right.
                    await ImgVm.RotatePage(270);
                    // Re-rendering after the awaited rotation lets controls that read ImgVm
                    // reflect the page's new state.
                    StateHasChanged();
                }));
                builder.AddMarkupContent(113, "<svg class=\"icon\"><use xlink:href=\"#icon_rotateleft\"></use></svg>");
                builder.CloseElement();
                builder.AddMarkupContent(114, "\r\n        ");

                builder.OpenElement(115, "button");
                builder.AddAttribute(116, "class", "iconbutton icongrey");
                builder.AddAttribute(117, "title", L["Button_Page_RotateRight_ToolTip"].Value);
                builder.AddAttribute(118, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
                {
                    await ImgVm.RotatePage(90);
                    StateHasChanged();
                }));
                builder.AddMarkupContent(119, "<svg class=\"icon\"><use xlink:href=\"#icon_rotateright\"></use></svg>");
                builder.CloseElement();

                // Both branches render the same two buttons with the same ids, titles and
                // handlers; they differ in the off button's class and in which circle icons are
                // drawn.
                if (ImgVm.IsPageConfirmedOffViewer)
                {
                    builder.OpenElement(120, "button");
                    builder.AddAttribute(121, "id", "btnPageConfirmedOff");
                    // Inside this branch the condition is already true, so the off button always
                    // gets iconcheckedred here.
                    builder.AddAttribute(122, "class", "iconbuttontoggle " + (ImgVm.IsPageConfirmedOffViewer ? "iconcheckedred" : "icongreylight"));
                    builder.AddAttribute(123, "style", "margin-left: auto; padding-right: 0px;");
                    builder.AddAttribute(124, "title", L["Button_Page_Unconfirm_ToolTip"].Value);
                    builder.AddEventPreventDefaultAttribute(125, "onkeydown", true);
                    builder.AddAttribute(126, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleBtnEnterKey));
                    // Each click assigns true to its own property; nothing in this toolbar ever
                    // sets either property to false.
                    builder.AddAttribute(127, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ImgVm.IsPageConfirmedOffViewer = true; }));
                    builder.AddMarkupContent(128, "<svg class=\"icon\"><use xlink:href=\"#icon-circleinvalid\"></use></svg>");
                    builder.CloseElement();
                    builder.AddMarkupContent(129, "\r\n            ");

                    builder.OpenElement(130, "button");
                    builder.AddAttribute(131, "id", "btnPageConfirmedOn");
                    builder.AddAttribute(132, "class", "iconbuttontoggle " + (ImgVm.IsPageConfirmedOnViewer ? "iconcheckedgreen" : "icongreylight"));
                    builder.AddAttribute(133, "style", "padding-left: 0px;");
                    builder.AddAttribute(134, "title", L["Button_Page_Confirm_ToolTip"].Value);
                    builder.AddEventPreventDefaultAttribute(135, "onkeydown", true);
                    builder.AddAttribute(136, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleBtnEnterKey));
                    builder.AddAttribute(137, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ImgVm.IsPageConfirmedOnViewer = true; }));
                    builder.AddMarkupContent(138, "<svg class=\"icon\"><use xlink:href=\"#icon-circle\"></use></svg>");
                    builder.CloseElement();
                }
                else
                {
                    // When the page is not marked as unconfirmed, the off button renders greyed
                    // and the on button shows the valid-circle icon, coloured green only if
                    // IsPageConfirmedOnViewer is true.
                    builder.OpenElement(139, "button");
                    builder.AddAttribute(140, "id", "btnPageConfirmedOff");
                    builder.AddAttribute(141, "class", "iconbuttontoggle " + (ImgVm.IsPageConfirmedOffViewer ? "iconcheckedred" : "icongreylight"));
                    builder.AddAttribute(142, "style", "margin-left: auto; padding-right: 0px;");
                    builder.AddAttribute(143, "title", L["Button_Page_Unconfirm_ToolTip"].Value);
                    builder.AddEventPreventDefaultAttribute(144, "onkeydown", true);
                    builder.AddAttribute(145, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleBtnEnterKey));
                    builder.AddAttribute(146, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ImgVm.IsPageConfirmedOffViewer = true; }));
                    builder.AddMarkupContent(147, "<svg class=\"icon\"><use xlink:href=\"#icon-circle\"></use></svg>");
                    builder.CloseElement();
                    builder.AddMarkupContent(148, "\r\n            ");

                    builder.OpenElement(149, "button");
                    builder.AddAttribute(150, "id", "btnPageConfirmedOn");
                    builder.AddAttribute(151, "class", "iconbuttontoggle " + (ImgVm.IsPageConfirmedOnViewer ? "iconcheckedgreen" : "icongreylight"));
                    builder.AddAttribute(152, "style", "padding-left: 0px;");
                    builder.AddAttribute(153, "title", L["Button_Page_Confirm_ToolTip"].Value);
                    builder.AddEventPreventDefaultAttribute(154, "onkeydown", true);
                    builder.AddAttribute(155, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleBtnEnterKey));
                    builder.AddAttribute(156, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ImgVm.IsPageConfirmedOnViewer = true; }));
                    builder.AddMarkupContent(157, "<svg class=\"icon\"><use xlink:href=\"#icon-circlevalid\"></use></svg>");
                    builder.CloseElement();
                }
            }

            // Closes the outer toolbar div opened at the start of the render.
            builder.CloseElement();
        }
    }
}
