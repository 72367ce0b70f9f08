/*
 * Renders the page-comment UI for the zone-selection batch view and drives its placement in the
 * browser. BuildRenderTree reads ViewModel.PageCommentDialogVm. When it is null, only the
 * stylesheet renders. Otherwise it renders either a floating bubble, showing read-only text or an
 * editable textarea, or, when UseModalPageCommentDialog is true and the comment is editable, a
 * modal window. Cancel clears PageCommentDialogVm and Save calls its CloseAction. After each
 * render, OnAfterRenderAsync calls JavaScript to position and focus the bubble or to make the
 * modal draggable, and uses two flags so that this work is not repeated on every render.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using CyteNix.Data.ZoneSelection;
using Telerik.Blazor.Components;

namespace CyteNix.Pages.ZoneSelection.Components
{
    [Authorize]
    public class PageCommentDialog : ComponentBase
    {
        /// <summary>
        /// Set once the modal has been made draggable, so later renders skip the script calls; it
        /// is cleared again when the bubble path runs or the comment closes.
        /// </summary>
        private bool isDraggableEnabled;
        /// <summary>
        /// True while an editable bubble has already been focused, so re-renders caused by typing
        /// do not call the focus script again; it is reset when the comment closes.
        /// </summary>
        private bool isBubbleEditorActive;

        /// <summary>
        /// Emitted on every render. It gives .pagecommentbubble a fixed default position and hidden
        /// visibility, so placing the bubble is left to the positionPageCommentBubble call made
        /// after rendering; the arrow's horizontal offset is read from the
        /// --pagecommentbubble-arrow-left custom property.
        /// </summary>
        private const string BubbleStyles = "<style>\r\n    .docnote {\r\n        height: 100%;\r\n    }\r\n\r\n    textarea.k-input-inner {\r\n        height: 100%;\r\n        box-sizing: border-box;\r\n        display: block;\r\n    }\r\n\r\n    .pagecommentbubble {\r\n        position: fixed;\r\n        top: 96px;\r\n        left: 96px;\r\n        z-index: 1002;\r\n        width: 360px;\r\n        max-width: calc(100vw - 24px);\r\n        max-height: 260px;\r\n        padding: 12px 14px;\r\n        border: 1px solid var(--color-lightgrey);\r\n        border-radius: 6px;\r\n        background: white;\r\n        box-shadow: 0 6px 18px rgba(0, 0, 0, 0.18);\r\n        color: var(--color-strong);\r\n        pointer-events: auto;\r\n        visibility: hidden;\r\n    }\r\n\r\n        .pagecommentbubble.positioned {\r\n            transition: top 120ms ease, left 120ms ease;\r\n        }\r\n\r\n        .pagecommentbubble.editing {\r\n            max-height: none;\r\n        }\r\n\r\n        .pagecommentbubble:before {\r\n            content: \"\";\r\n            position: absolute;\r\n            left: var(--pagecommentbubble-arrow-left, 50%);\r\n            bottom: -11px;\r\n            width: 0;\r\n            height: 0;\r\n            transform: translateX(-50%);\r\n            border-left: 9px solid transparent;\r\n            border-right: 9px solid transparent;\r\n            border-top: 11px solid var(--color-lightgrey);\r\n        }\r\n\r\n        .pagecommentbubble:after {\r\n            content: \"\";\r\n            position: absolute;\r\n            left: var(--pagecommentbubble-arrow-left, 50%);\r\n            bottom: -10px;\r\n            width: 0;\r\n            height: 0;\r\n            transform: translateX(-50%);\r\n            border-left: 8px solid transparent;\r\n            border-right: 8px solid transparent;\r\n            border-top: 10px solid white;\r\n        }\r\n\r\n    .pagecommentbubbleheader {\r\n        display: flex;\r\n        align-items: center;\r\n        justify-content: space-between;\r\n        gap: 8px;\r\n        font-size: 12px;\r\n        font-weight: 600;\r\n        color: var(--color-orangedark);\r\n        margin-bottom: 8px;\r\n    }\r\n\r\n        .pagecommentbubbleheader .iconbutton {\r\n            width: 24px;\r\n            height: 24px;\r\n            padding: 0;\r\n            margin: -4px -6px 0 0;\r\n        }\r\n\r\n        .pagecommentbubbleheader .icon {\r\n            width: 24px;\r\n            height: 24px;\r\n        }\r\n\r\n    .pagecommentbubblemeta {\r\n        display: flex;\r\n        flex-direction: column;\r\n        gap: 2px;\r\n        margin: -2px 0 8px;\r\n        color: var(--color-grey);\r\n        font-size: 11px;\r\n        line-height: 1.3;\r\n    }\r\n\r\n        .pagecommentbubblemeta span {\r\n            overflow: hidden;\r\n            text-overflow: ellipsis;\r\n            white-space: nowrap;\r\n        }\r\n\r\n    .pagecommentbubblebody {\r\n        max-height: 170px;\r\n        overflow: hidden;\r\n        white-space: pre-wrap;\r\n        overflow-wrap: anywhere;\r\n        font-size: 13px;\r\n        line-height: 1.4;\r\n    }\r\n\r\n    .pagecommentbubbletextarea {\r\n        width: 100%;\r\n        min-height: 92px;\r\n        max-height: 160px;\r\n        resize: vertical;\r\n        box-sizing: border-box;\r\n        border: 1px solid var(--color-lightgrey);\r\n        border-radius: 4px;\r\n        padding: 8px;\r\n        color: var(--color-strong);\r\n        font-size: 13px;\r\n        line-height: 1.4;\r\n    }\r\n\r\n        .pagecommentbubbletextarea:focus {\r\n            border-color: var(--color-orangedark);\r\n            outline: none;\r\n        }\r\n\r\n    .pagecommentbubblefooter {\r\n        display: flex;\r\n        justify-content: flex-end;\r\n        gap: 8px;\r\n        margin-top: 10px;\r\n    }\r\n</style>";

        /// <summary>
        /// The view model whose PageCommentDialogVm decides what renders; setting that property to
        /// null is how every close path removes the comment UI.
        /// </summary>
        [Parameter]
        public ZoneSelectionBatchViewModel ViewModel { get; set; }

        /// <summary>
        /// Selects between the bubble and the modal for editable comments; read-only comments
        /// always use the bubble, whatever this returns.
        /// </summary>
        private bool UseModalPageCommentDialog => false;

        /// <summary>
        /// Sequence numbers are fixed literals per position so the renderer can diff branches
        /// reliably; the bubble branch uses 1–47 and the modal branch 48–91, which keeps the two
        /// sets of numbers apart.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.AddMarkupContent(0, BubbleStyles);

            // The bubble is used for read-only comments, and for editable ones whenever
            // UseModalPageCommentDialog is false; this condition matches the first branch in
            // OnAfterRenderAsync, so rendering and scripting agree.
            if (ViewModel?.PageCommentDialogVm != null && (ViewModel.PageCommentDialogVm.IsReadOnly || !UseModalPageCommentDialog))
            {
                var dialogVm = ViewModel.PageCommentDialogVm;

                __builder.OpenElement(1, "div");
                __builder.AddAttribute(2, "id", "pagecommentbubble");
                // The editing class lifts the stylesheet's 260px max-height so the textarea and
                // footer buttons fit.
                __builder.AddAttribute(3, "class", "pagecommentbubble" + (!dialogVm.IsReadOnly ? " editing" : ""));
                // Double-clicking the bubble goes to HandleBubbleDoubleClick, which acts only on
                // read-only comments; stopping propagation keeps the double-click from also
                // reaching elements beneath the bubble.
                __builder.AddAttribute(4, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleBubbleDoubleClick));
                __builder.AddEventStopPropagationAttribute(5, "ondblclick", true);

                __builder.OpenElement(6, "div");
                __builder.AddAttribute(7, "class", "pagecommentbubbleheader");
                __builder.OpenElement(8, "span");
                __builder.AddContent(9, L["PageComment_Title"].Value);
                __builder.CloseElement();
                // Only the editable bubble gets a header close button; a read-only bubble has no
                // close control of its own here.
                if (!dialogVm.IsReadOnly)
                {
                    __builder.OpenElement(10, "button");
                    __builder.AddAttribute(11, "class", "iconbutton icongrey");
                    __builder.AddAttribute(12, "title", L["Button_Cancel_ToolTip"].Value);
                    __builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePageCommentDialog));
                    __builder.AddMarkupContent(14, "<svg class=\"icon\"><use xlink:href=\"#icon-windowclose\"></use></svg>");
                    __builder.CloseElement();
                }
                __builder.CloseElement();

                // Author and date lines are each skipped when blank or whitespace, so with
                // HasMetadata true but CreatedBy empty, only the date span appears.
                if (dialogVm.HasMetadata)
                {
                    __builder.OpenElement(15, "div");
                    __builder.AddAttribute(16, "class", "pagecommentbubblemeta");
                    if (!string.IsNullOrWhiteSpace(dialogVm.CreatedBy))
                    {
                        __builder.OpenElement(17, "span");
                        __builder.OpenElement(18, "strong");
                        __builder.AddContent(19, L["PageComment_Author"].Value);
                        __builder.AddContent(20, ":");
                        __builder.CloseElement();
                        __builder.AddContent(21, " ");
                        __builder.AddContent(22, dialogVm.CreatedBy);
                        __builder.CloseElement();
                    }
                    if (!string.IsNullOrWhiteSpace(dialogVm.CreatedDisplay))
                    {
                        __builder.OpenElement(23, "span");
                        __builder.OpenElement(24, "strong");
                        __builder.AddContent(25, L["PageComment_DateCreated"].Value);
                        __builder.AddContent(26, ":");
                        __builder.CloseElement();
                        __builder.AddContent(27, " ");
                        __builder.AddContent(28, dialogVm.CreatedDisplay);
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }

                // Read-only text goes into a div whose stylesheet rule keeps line breaks
                // (pre-wrap) and clips at 170px, while the editable form gets a textarea and
                // Cancel/Save buttons.
                if (dialogVm.IsReadOnly)
                {
                    __builder.OpenElement(29, "div");
                    __builder.AddAttribute(30, "class", "pagecommentbubblebody");
                    __builder.AddContent(31, dialogVm.Comment);
                    __builder.CloseElement();
                }
                else
                {
                    __builder.OpenElement(32, "textarea");
                    __builder.AddAttribute(33, "id", "pagecommentbubbletext");
                    __builder.AddAttribute(34, "class", "pagecommentbubbletextarea");
                    __builder.AddAttribute(35, "value", BindConverter.FormatValue(ViewModel.PageCommentDialogVm.Comment, null));
                    // Binding on oninput writes every keystroke straight into
                    // PageCommentDialogVm.Comment, so Save sees the latest text without a blur or
                    // change event.
                    __builder.AddAttribute(36, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => { ViewModel.PageCommentDialogVm.Comment = value; }, ViewModel.PageCommentDialogVm.Comment, null));
                    // Marks value as updated by the browser so the renderer treats the textarea's
                    // live value as current when it diffs.
                    __builder.SetUpdatesAttributeName("value");
                    __builder.CloseElement();

                    __builder.OpenElement(37, "div");
                    __builder.AddAttribute(38, "class", "pagecommentbubblefooter");
                    __builder.OpenElement(39, "button");
                    __builder.AddAttribute(40, "class", "btn btnsecondary btnpreventprop");
                    __builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePageCommentDialog));
                    __builder.AddContent(42, L["Button_Cancel"].Value);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(43, "\r\n                ");
                    __builder.OpenElement(44, "button");
                    __builder.AddAttribute(45, "class", "btn btnprimary btnpreventprop");
                    __builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SavePageCommentDialog));
                    __builder.AddContent(47, L["Button_Save"].Value);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }

                __builder.CloseElement();
                // Returning here stops the modal markup below from also rendering for the same
                // comment.
                return;
            }

            // Reached only for an editable comment while UseModalPageCommentDialog is true.
            if (ViewModel?.PageCommentDialogVm != null && UseModalPageCommentDialog)
            {
                __builder.OpenElement(48, "div");
                __builder.AddAttribute(49, "class", "k-dialog-wrapper " + (ViewModel?.PageCommentDialogVm != null ? "popupvisible" : ""));
                __builder.AddAttribute(50, "style", "display: " + (ViewModel?.PageCommentDialogVm != null ? "block" : "none") + ";");
                __builder.AddMarkupContent(51, "<div class=\"k-overlay\"></div>\r\n        ");

                __builder.OpenElement(52, "div");
                __builder.AddAttribute(53, "class", "k-window");
                __builder.AddAttribute(54, "id", "draggable-pagecomment");
                __builder.AddAttribute(55, "style", "width: 600px; position: absolute;");

                __builder.OpenElement(56, "div");
                __builder.AddAttribute(57, "class", "windowheader");
                __builder.OpenElement(58, "div");
                __builder.AddContent(59, L["PageComment_Title"].Value);
                __builder.CloseElement();
                __builder.AddMarkupContent(60, "\r\n                ");
                __builder.OpenElement(61, "button");
                __builder.AddAttribute(62, "class", "iconbutton btnwindowclose");
                __builder.AddAttribute(63, "style", "margin-left:auto;");
                __builder.AddAttribute(64, "title", L["Button_Cancel_ToolTip"].Value);
                // The modal's close icon, like its Cancel button, discards edits by dropping
                // PageCommentDialogVm rather than calling CloseAction.
                __builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.PageCommentDialogVm = null; }));
                __builder.AddMarkupContent(66, "<svg class=\"icon\" style=\"width: 36px; height: 36px;\"><use xlink:href=\"#icon-windowclose\"></use></svg>");
                __builder.CloseElement();
                __builder.CloseElement();

                __builder.AddMarkupContent(67, "\r\n\r\n            <div class=\"hl\"></div>\r\n\r\n            ");

                __builder.OpenElement(68, "div");
                __builder.AddAttribute(69, "class", "windowbody");
                __builder.AddAttribute(70, "style", "display: flex; flex-direction: column; gap: 0px; height:300px");
                if (ViewModel != null && ViewModel.PageCommentDialogVm != null)
                {
                    __builder.OpenElement(71, "span");
                    __builder.AddAttribute(72, "class", "windowbodyheader");
                    __builder.AddContent(73, L["Comments_Header"].Value);
                    __builder.CloseElement();

                    // Value, ValueChanged and ValueExpression together give the Telerik text area
                    // two-way binding to PageCommentDialogVm.Comment.
                    __builder.OpenComponent<TelerikTextArea>(74);
                    __builder.AddComponentParameter(75, "Class", "docnote");
                    __builder.AddComponentParameter(76, "Width", "100%");
                    __builder.AddComponentParameter(77, "Value", ViewModel.PageCommentDialogVm.Comment);
                    __builder.AddComponentParameter(78, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { ViewModel.PageCommentDialogVm.Comment = value; }));
                    __builder.AddComponentParameter(79, "ValueExpression", (Expression<Func<string>>)(() => ViewModel.PageCommentDialogVm.Comment));
                    __builder.CloseComponent();
                }
                __builder.CloseElement();

                __builder.AddMarkupContent(80, "\r\n\r\n            <div class=\"hl\"></div>\r\n\r\n            ");

                __builder.OpenElement(81, "div");
                __builder.AddAttribute(82, "class", "windowfooter");
                __builder.OpenElement(83, "button");
                __builder.AddAttribute(84, "class", "btn btnsecondary btnpreventprop");
                __builder.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.PageCommentDialogVm = null; }));
                __builder.AddContent(86, L["Button_Cancel"].Value);
                __builder.CloseElement();
                __builder.AddMarkupContent(87, "\r\n                ");
                __builder.OpenElement(88, "button");
                __builder.AddAttribute(89, "class", "btn btnprimary btnpreventprop");
                // Save in the modal runs CloseAction directly and does not clear
                // PageCommentDialogVm itself.
                __builder.AddAttribute(90, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.PageCommentDialogVm.CloseAction(); }));
                __builder.AddContent(91, L["Button_Save"].Value);
                __builder.CloseElement();
                __builder.CloseElement();

                __builder.CloseElement();
                __builder.CloseElement();
            }
        }

        /// <summary>
        /// Hands the read-only bubble over to the image viewer's ShowPageCommentDialog with false;
        /// both view models are null-checked, so a missing one makes this a no-op.
        /// </summary>
        private void OpenSelectedPageCommentDialog()
        {
            ViewModel?.ImageViewerViewModel?.ShowPageCommentDialog(false);
        }

        /// <summary>
        /// A double-click on an editable bubble does nothing, so double-clicks inside the textarea
        /// do not reopen the comment.
        /// </summary>
        private void HandleBubbleDoubleClick()
        {
            if (ViewModel?.PageCommentDialogVm?.IsReadOnly ?? false)
            {
                OpenSelectedPageCommentDialog();
            }
        }

        /// <summary>
        /// Clearing PageCommentDialogVm removes the comment UI on the next render and sends
        /// OnAfterRenderAsync to its reset branch.
        /// </summary>
        private void ClosePageCommentDialog()
        {
            if (ViewModel != null)
            {
                ViewModel.PageCommentDialogVm = null;
            }
        }

        /// <summary>
        /// Nothing here clears the view model or re-renders; any effect of saving comes from
        /// CloseAction.
        /// </summary>
        private void SavePageCommentDialog()
        {
            ViewModel?.PageCommentDialogVm?.CloseAction();
        }

        /// <summary>
        /// The three branches mirror the render decision: the bubble is placed and focused, an
        /// editable modal is made draggable once, and when no comment is open the flags are reset
        /// and the page-comment icon is shown again.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (ViewModel?.PageCommentDialogVm != null && (ViewModel.PageCommentDialogVm.IsReadOnly || !UseModalPageCommentDialog))
            {
                // The view model is captured before awaiting so each later step can check that the
                // same comment is still open; if it was closed or replaced during the delay, the
                // stale pass stops instead of positioning the wrong bubble.
                var dialogVm = ViewModel.PageCommentDialogVm;
                isDraggableEnabled = false;
                // The 30ms wait comes before the positioning script; every equality check after an
                // await guards against the comment having changed meanwhile.
                await Task.Delay(30);
                if (ViewModel?.PageCommentDialogVm != dialogVm)
                {
                    return;
                }
                try
                {
                    await JSRuntime.InvokeVoidAsync("positionPageCommentBubble");
                    if (ViewModel?.PageCommentDialogVm != dialogVm)
                    {
                        return;
                    }
                    // Focus is given only on the first pass for an editable bubble; without
                    // isBubbleEditorActive every re-render from typing would call
                    // focusInputFromBlazor again.
                    if (!dialogVm.IsReadOnly && !isBubbleEditorActive)
                    {
                        await JSRuntime.InvokeVoidAsync("focusInputFromBlazor", "#pagecommentbubbletext");
                    }

                    // The flag is updated only if the same comment is still open, so a newer
                    // comment opened during the awaits is not marked as already focused.
                    if (ViewModel?.PageCommentDialogVm == dialogVm)
                    {
                        isBubbleEditorActive = !dialogVm.IsReadOnly;
                    }
                }
                catch (JSDisconnectedException)
                {
                    // The SignalR circuit can disconnect while a comment bubble is still rendering.
                }
            }
            else if (ViewModel?.PageCommentDialogVm != null && !ViewModel.PageCommentDialogVm.IsReadOnly && !isDraggableEnabled)
            {
                // The flag is set before the awaits so renders that land during them do not start
                // the draggable setup a second time.
                isDraggableEnabled = true;
                await Task.Delay(10);
                await JSRuntime.InvokeVoidAsync("setSelectedPageCommentIconVisible", true);
                await ViewModel.EnablePageCommentDialogDraggable(JSRuntime);
            }
            else if (ViewModel?.PageCommentDialogVm == null || ViewModel.PageCommentDialogVm.IsReadOnly)
            {
                if (ViewModel?.PageCommentDialogVm == null)
                {
                    await JSRuntime.InvokeVoidAsync("setSelectedPageCommentIconVisible", true);
                }

                isDraggableEnabled = false;
                isBubbleEditorActive = false;
            }
        }

        /// <summary>
        /// Used for all browser calls: positionPageCommentBubble, focusInputFromBlazor,
        /// setSelectedPageCommentIconVisible and the view model's draggable setup.
        /// </summary>
        [Inject] private IJSRuntime JSRuntime { get; set; }
        /// <summary>
        /// Supplies every visible label; the keys come from the ZoneSelectionBatch resources.
        /// </summary>
        [Inject] private IStringLocalizer<ZoneSelectionBatch> L { get; set; }
    }
}
