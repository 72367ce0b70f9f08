/*
 * Renders a modal dialog in code that lets the user pick a predefined entry, type free text, or
 * both, depending on the state in the shared view model's ZoneDescriptionTextDialogVm. The dialog
 * is shown when that property is non-null and hidden with display:none when it is null, so opening
 * and closing mean setting or clearing it. Cancel and the header close button clear it. Save hands
 * control to the dialog model's CloseAction. Both inputs write straight back into the dialog
 * model, so its values are current when CloseAction runs.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using CECommon.Structures;
using Microsoft.Extensions.Localization;
using CyteNix.Data.ZoneSelection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using Telerik.Blazor.Components;

namespace CyteNix.Pages.ZoneSelection.Components;

[Authorize]
public class ZoneDescriptionTextDialog : ComponentBase
{
    [Parameter]
    public ZoneSelectionBatchViewModel ViewModel { get; set; }

    [Inject]
    private IStringLocalizer<CyteNix.Pages.ZoneSelectionBatch> L { get; set; }

    /// <summary>
    /// The integer passed to each builder call is a sequence number that Blazor uses to diff
    /// renders, so it must stay fixed for its call site and rise in source order; any added call
    /// needs a new number.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Visibility comes only from this null check, and the wrapper markup is emitted either
        // way, so hiding only switches CSS.
        bool isVisible = ViewModel.ZoneDescriptionTextDialogVm != null;

        builder.OpenElement(0, "div");
        // Visible yields "k-dialog-wrapper popupvisible"; hidden yields "k-dialog-wrapper " plus
        // display: none.
        builder.AddAttribute(1, "class", "k-dialog-wrapper " + (isVisible ? "popupvisible" : ""));
        builder.AddAttribute(2, "style", "display: " + (isVisible ? "block" : "none") + ";");
        builder.AddMarkupContent(3, "<div class=\"k-overlay\"></div>\r\n    ");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "k-window k-centered");
        builder.AddAttribute(6, "style", "width: 400px;");

        // Header with title and close icon
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "windowheader");
        builder.OpenElement(9, "div");
        builder.AddContent(10, L["RefusalGround_Title"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(11, "\r\n            ");
        builder.OpenElement(12, "button");
        builder.AddAttribute(13, "class", "iconbutton btnwindowclose");
        builder.AddAttribute(14, "style", "margin-left:auto;");
        builder.AddAttribute(15, "title", L["Button_Cancel_ToolTip"].Value);
        // Closing only clears the dialog model and saves nothing. The re-render that follows hides
        // the wrapper.
        builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.ZoneDescriptionTextDialogVm = null; }));
        builder.AddMarkupContent(17, "<svg class=\"icon\" style=\"width: 36px; height: 36px;\"><use xlink:href=\"#icon-windowclose\"></use></svg>");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(18, "\r\n\r\n        <div class=\"hl\"></div>\r\n\r\n        ");

        // Body
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "windowbody");
        builder.AddAttribute(21, "style", "display: flex; flex-direction: column;");
        // The wrapper is rendered while hidden too, so the dialog model's flags and values may be
        // read only after this null check.
        if (ViewModel.ZoneDescriptionTextDialogVm != null)
        {
            // ItemsVisibility and FreeTextVisibility are checked independently, so the body can
            // show either input, both, or neither.
            if (ViewModel.ZoneDescriptionTextDialogVm.ItemsVisibility)
            {
                builder.OpenElement(22, "span");
                builder.AddAttribute(23, "class", "windowbodyheader");
                builder.AddAttribute(24, "style", "top: -4px;");
                builder.AddContent(25, L["Predefined"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(26, "\r\n                    ");

                builder.OpenComponent<TelerikComboBox<DictionaryData, string>>(27);
                // TextField and ValueField are both Key, so the displayed text and the bound
                // string are the key of the chosen DictionaryData. With AllowCustom false, only
                // listed keys can be selected.
                builder.AddComponentParameter(28, "Data", (IEnumerable<DictionaryData>)ViewModel.ZoneDescriptionTextDialogVm.Items);
                builder.AddComponentParameter(29, "Width", "100%");
                builder.AddComponentParameter(30, "TextField", "Key");
                builder.AddComponentParameter(31, "ClearButton", false);
                builder.AddComponentParameter(32, "ValueField", "Key");
                builder.AddComponentParameter(33, "AllowCustom", false);
                builder.AddComponentParameter(34, "Value", ViewModel.ZoneDescriptionTextDialogVm.SelectedValue);
                // Value, ValueChanged and ValueExpression together give two-way binding: each
                // selection is stored back on the dialog model immediately.
                builder.AddComponentParameter(35, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { ViewModel.ZoneDescriptionTextDialogVm.SelectedValue = value; }));
                builder.AddComponentParameter(36, "ValueExpression", (Expression<Func<string>>)(() => ViewModel.ZoneDescriptionTextDialogVm.SelectedValue));
                builder.CloseComponent();
            }
            if (ViewModel.ZoneDescriptionTextDialogVm.FreeTextVisibility)
            {
                builder.OpenElement(37, "span");
                builder.AddAttribute(38, "class", "windowbodyheader");
                builder.AddContent(39, L["FreeText"].Value);
                builder.CloseElement();

                builder.OpenComponent<TelerikTextBox>(40);
                builder.AddComponentParameter(41, "Width", "100%");
                builder.AddComponentParameter(42, "Title", L["FreeText_ToolTip"].Value);
                builder.AddComponentParameter(43, "Value", ViewModel.ZoneDescriptionTextDialogVm.DescriptionValue);
                // Each keystroke-driven change replaces DescriptionValue on the dialog model, so
                // Save sees the latest text without reading the control.
                builder.AddComponentParameter(44, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { ViewModel.ZoneDescriptionTextDialogVm.DescriptionValue = value; }));
                builder.AddComponentParameter(45, "ValueExpression", (Expression<Func<string>>)(() => ViewModel.ZoneDescriptionTextDialogVm.DescriptionValue));
                builder.CloseComponent();
            }
        }
        builder.CloseElement();

        builder.AddMarkupContent(46, "\r\n\r\n        <div class=\"hl\"></div>\r\n\r\n        ");

        // Footer with cancel and save
        builder.OpenElement(47, "div");
        builder.AddAttribute(48, "class", "windowfooter");
        builder.OpenElement(49, "button");
        builder.AddAttribute(50, "class", "btn btnsecondary btnpreventprop");
        builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.ZoneDescriptionTextDialogVm = null; }));
        builder.AddContent(52, L["Button_Cancel"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(53, "\r\n            ");
        builder.OpenElement(54, "button");
        builder.AddAttribute(55, "class", "btn btnprimary btnpreventprop");
        // Save does no work of its own. Whatever CloseAction does, including clearing the dialog
        // model to hide the dialog, decides the outcome.
        builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.ZoneDescriptionTextDialogVm.CloseAction.Invoke(); }));
        builder.AddContent(57, L["Button_Save"].Value);
        builder.CloseElement();
        builder.CloseElement();

        // The first close ends the k-window div and the second ends the outer k-dialog-wrapper
        // div.
        builder.CloseElement();
        builder.CloseElement();
    }
}
