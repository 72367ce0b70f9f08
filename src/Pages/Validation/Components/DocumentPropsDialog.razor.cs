/*
 * Builds the document properties dialog as a hand-written render tree. The dialog is open whenever
 * ViewModel.DocumentPropsDialogVm is non-null and closes when that is set back to null. The form
 * edits two fields of the dialog view model, DocumentType chosen from its DocumentTypes list and a
 * free-text Note, and writes each change straight back. Save defers to the dialog's CloseAction,
 * so saving and closing are decided there. Both the header close button and Cancel simply drop the
 * dialog object.
 */
using System;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using CyteNix.Data.Validation;
using Telerik.Blazor.Components;

namespace CyteNix.Pages.Validation.Components;

[Authorize]
public class DocumentPropsDialog : ComponentBase
{
    [Parameter]
    public ValidationBatchViewModel? ViewModel { get; set; }
    [Inject] private IStringLocalizer<ZoneSelectionBatch> L { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A missing ViewModel is tolerated here and treated the same as having no dialog.
        var dialog = ViewModel?.DocumentPropsDialogVm;

        // The style block is emitted on every render, open or not, and sizes the note text area
        // through the docnote class given to it below.
        builder.AddMarkupContent(0, "<style>\r\n    .docnote {\r\n        height: 230px;\r\n    }\r\n</style>");

        builder.OpenElement(1, "div");
        // The open state is signalled both by the popupvisible class and by the inline display
        // style, and both depend only on whether the dialog exists.
        builder.AddAttribute(2, "class", "k-dialog-wrapper " + (dialog != null ? "popupvisible" : ""));
        builder.AddAttribute(3, "style", "display: " + (dialog != null ? "block" : "none") + ";");
        builder.AddMarkupContent(4, "<div class=\"k-overlay\"></div>");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "k-window k-centered");
        builder.AddAttribute(7, "style", "width: 600px;");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "windowheader");
        builder.AddMarkupContent(10, "<div>Document eigenschappen</div>");
        builder.OpenElement(11, "button");
        builder.AddAttribute(12, "class", "iconbutton btnwindowclose");
        builder.AddAttribute(13, "style", "margin-left:auto;");
        builder.AddAttribute(14, "title", L["Button_Cancel_ToolTip"].Value);
        // Closing discards the dialog view model, so edits to the type or note that were not saved
        // are lost, and reopening needs a new dialog object.
        builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel!.DocumentPropsDialogVm = null));
        builder.AddMarkupContent(16, "<svg class=\"icon\" style=\"width: 36px; height: 36px;\"><use xlink:href=\"#icon-windowclose\"></use></svg>");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(17, "<div class=\"hl\"></div>");

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "windowbody");
        // The body container is always rendered at a fixed height; only its contents depend on the
        // dialog.
        builder.AddAttribute(20, "style", "display: flex; flex-direction: column; height:300px");
        if (dialog != null)
        {
            builder.OpenElement(21, "div");
            builder.AddMarkupContent(22, "<label class=\"k-label k-form-label\">Document type:</label>");
            builder.OpenComponent<TelerikDropDownList<string, string>>(23);
            // The data and the value are both plain strings, so the list entries themselves are
            // what get written back to DocumentType.
            builder.AddComponentParameter(24, "Data", dialog.DocumentTypes);
            builder.AddComponentParameter(25, "Id", "service");
            builder.AddComponentParameter(26, "Width", "250px");
            builder.AddComponentParameter(27, "Value", dialog.DocumentType);
            builder.AddComponentParameter(28, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ViewModel!.DocumentPropsDialogVm!.DocumentType = value));
            builder.AddComponentParameter(29, "ValueExpression", (Expression<Func<string>>)(() => ViewModel!.DocumentPropsDialogVm!.DocumentType));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(30, "span");
            builder.AddAttribute(31, "class", "windowbodyheader");
            builder.AddContent(32, L["Notes"].Value);
            builder.CloseElement();

            builder.OpenComponent<TelerikTextArea>(33);
            builder.AddComponentParameter(34, "Class", "docnote");
            builder.AddComponentParameter(35, "Width", "100%");
            builder.AddComponentParameter(36, "Value", dialog.Note);
            // Each change the text area reports is written straight into Note with no local copy,
            // so Cancel can only undo edits by dropping the whole dialog.
            builder.AddComponentParameter(37, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ViewModel!.DocumentPropsDialogVm!.Note = value));
            builder.AddComponentParameter(38, "ValueExpression", (Expression<Func<string>>)(() => ViewModel!.DocumentPropsDialogVm!.Note));
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.AddMarkupContent(39, "<div class=\"hl\"></div>");

        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", "windowfooter");
        builder.OpenElement(42, "button");
        builder.AddAttribute(43, "class", "btn btnsecondary btnpreventprop");
        builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel!.DocumentPropsDialogVm = null));
        builder.AddContent(45, L["Button_Cancel"].Value);
        builder.CloseElement();
        builder.AddContent(46, " ");
        builder.OpenElement(47, "button");
        builder.AddAttribute(48, "class", "btn btnprimary btnpreventprop");
        // If the dialog has already been dropped, the null-conditional makes Save do nothing.
        // Otherwise the dialog's CloseAction decides what is saved and whether the dialog closes.
        builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel?.DocumentPropsDialogVm?.CloseAction.Invoke()));
        builder.AddContent(50, L["Button_Save"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }
}
