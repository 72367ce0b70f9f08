/*
 * Builds the batch close dialog by hand as a render tree: a modal shell, a group of radio options,
 * a notes box, and Cancel and Execute buttons. All state lives on the view model's
 * BatchCloseOptionsDialogVm. The radios write Option through SelectionChanged, the text box writes
 * Note, and Execute hands control to HandleBatchCloseOptions. On each render, the dialog's
 * visibility and Can flags decide which options appear and which are disabled.
 */
using System;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using CyteNix.Data.Validation;
using CyteNix.Data.Validation.Dialogs;
using Telerik.Blazor.Components;

namespace CyteNix.Pages.Validation.Components;

[Authorize]
public class BatchCloseOptionsDialogV : ComponentBase
{
    [Parameter]
    public ValidationBatchViewModel? ViewModel { get; set; }
    [Inject] private IStringLocalizer<ZoneSelectionBatch> L { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // ViewModel must be set before the first render because it is dereferenced directly. The
        // dialog itself may be null: the shell still renders, but it stays hidden and the body is
        // skipped.
        var dialog = ViewModel!.BatchCloseOptionsDialogVm;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "k-dialog-wrapper");
        // The shell is shown only when the dialog exists and IsVisible is true.
        builder.AddAttribute(2, "style", "display: " + (dialog != null && dialog.IsVisible ? "block" : "none") + ";");
        builder.AddMarkupContent(3, "<div class=\"k-overlay\"></div>");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "k-window k-centered");
        builder.AddAttribute(6, "style", "width: 540px;");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "windowheader");
        builder.OpenElement(9, "div");
        builder.AddContent(10, L["BatchClose_Title"].Value);
        builder.CloseElement();
        builder.OpenElement(11, "button");
        builder.AddAttribute(12, "class", "iconbutton btnwindowclose");
        builder.AddAttribute(13, "style", "margin-left:auto;");
        builder.AddAttribute(14, "title", L["Button_Cancel_ToolTip"].Value);
        // The header close button only clears IsVisible, so the dialog object keeps its chosen
        // option and note. The footer Cancel instead discards the whole dialog view model.
        builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel!.BatchCloseOptionsDialogVm!.IsVisible = false));
        builder.AddMarkupContent(16, "<svg class=\"icon\" style=\"width: 36px; height: 36px;\"><use xlink:href=\"#icon-windowclose\"></use></svg>");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(17, "<div class=\"hl\"></div>");

        if (dialog != null)
        {
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "windowbody");

            // Each option gets a fixed outer sequence number from 20 to 27 at its call site, so
            // the diff can match options even when the conditional ones below come and go.
            RenderOption(builder, 20, "suspendSave", "0", BatchCloseOptions.SuspendWithChanges, false, "SuspendAndSave");
            RenderOption(builder, 21, "suspendDiscard", "1", BatchCloseOptions.SuspendWithoutChanges, false, "SuspendNoSave");
            // Close is always listed but is disabled when CanClose is false. ClosePartial below
            // follows the same pattern with CanClosePartial.
            RenderOption(builder, 22, "close", "2", BatchCloseOptions.Close, !dialog.CanClose, "Close");

            if (dialog.IsPartialVisible)
            {
                RenderOption(builder, 23, "closepartial", "7", BatchCloseOptions.ClosePartial, !dialog.CanClosePartial, "ClosePartial");
            }
            if (dialog.IsRejectVisible)
            {
                RenderOption(builder, 24, "reject", "3", BatchCloseOptions.Reject, false, "Reject");
            }
            if (dialog.IsDeleteVisible)
            {
                RenderOption(builder, 25, "delete", "4", BatchCloseOptions.Delete, false, "Delete");
            }
            if (dialog.IsMoveToVisible)
            {
                RenderOption(builder, 26, "movetoerror", "5", BatchCloseOptions.MoveToError, false, "MoveToError");
                RenderOption(builder, 27, "movetoprocessed", "6", BatchCloseOptions.MoveToProcessed, false, "MoveToProcessed");
            }

            builder.OpenElement(28, "span");
            builder.AddAttribute(29, "class", "windowbodyheader");
            builder.AddContent(30, L["Notes"].Value);
            builder.CloseElement();

            builder.OpenComponent<TelerikTextBox>(31);
            builder.AddComponentParameter(32, "Width", "100%");
            builder.AddComponentParameter(33, "Value", dialog.Note);
            // ValueChanged writes straight into the dialog's Note, and ValueExpression points at
            // the same property, as a two-way bind would generate.
            builder.AddComponentParameter(34, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ViewModel!.BatchCloseOptionsDialogVm!.Note = value));
            builder.AddComponentParameter(35, "ValueExpression", (Expression<Func<string>>)(() => ViewModel!.BatchCloseOptionsDialogVm!.Note));
            builder.CloseComponent();

            builder.CloseElement();
        }

        builder.AddMarkupContent(36, "<div class=\"hl\"></div>");

        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "windowfooter");
        builder.OpenElement(39, "button");
        builder.AddAttribute(40, "class", "btn btnsecondary");
        builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel!.BatchCloseOptionsDialogVm = null));
        builder.AddContent(42, L["Button_Cancel"].Value);
        builder.CloseElement();
        builder.AddContent(43, " ");
        builder.OpenElement(44, "button");
        builder.AddAttribute(45, "class", "btn btnprimary");
        // Execute does not hide or clear the dialog here; what is done with Option and Note is
        // left to HandleBatchCloseOptions.
        builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel!.HandleBatchCloseOptions()));
        builder.AddContent(47, L["Button_Execute"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders one radio button and its label inside a region, so the inner sequence numbers 0 to
    /// 14 can repeat across calls without clashing with the caller's numbers.
    /// </summary>
    private void RenderOption(RenderTreeBuilder builder, int sequence, string id, string value, BatchCloseOptions option, bool disabled, string labelKey)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "optiondiv");
        builder.OpenElement(2, "input");
        builder.AddAttribute(3, "type", "radio");
        builder.AddAttribute(4, "name", "bc");
        builder.AddAttribute(5, "id", id);
        builder.AddAttribute(6, "value", value);
        // A false value drops the attribute from the markup, so only disabled options carry it.
        builder.AddAttribute(7, "disabled", disabled);
        builder.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SelectionChanged));
        // The checked state is recomputed from the view model on each render, so it follows
        // Option. When there is no dialog, nothing is checked.
        builder.AddAttribute(9, "checked", ViewModel!.BatchCloseOptionsDialogVm?.Option == option);
        builder.CloseElement();
        builder.AddContent(10, " ");
        builder.OpenElement(11, "label");
        builder.AddAttribute(12, "for", id);
        builder.AddAttribute(13, "disabled", disabled);
        builder.AddContent(14, L[labelKey].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void SelectionChanged(ChangeEventArgs args)
    {
        // The radio value string is parsed and cast to the enum, so each value passed to
        // RenderOption must be the numeric value of the member it is paired with. For example,
        // clicking the option with value "2" stores (BatchCloseOptions)2, which the checked test
        // then compares with Close.
        ViewModel!.BatchCloseOptionsDialogVm!.Option = (BatchCloseOptions)int.Parse(args.Value!.ToString()!);
    }
}
