/*
 * Renders a modal dialog for editing document tags, building the render tree by hand instead of
 * from Razor markup. Whether the dialog shows depends only on whether
 * ViewModel.DocumentTagDialogVm is non-null. Both cancel buttons clear it, and save invokes its
 * CloseAction. The body binds a tag multiselect and a free-text box two-way to that same view
 * model, and its add button calls AddFreeText before re-rendering. BuildRenderTree calls the
 * header, body and footer builders in that order, and their sequence numbers rise across all three
 * methods.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using CyteNix.Data.ZoneSelection;
using Telerik.Blazor.Components;

namespace CyteNix.Pages.ZoneSelection.Components;

[Authorize]
public class DocumentTagDialog : ComponentBase
{
    /// <summary>
    /// Emitted first, at sequence 0, on every render. It fixes the multiselect height through the
    /// doctags class and caps the selected-tag area at 150px with vertical scrolling.
    /// </summary>
    private const string DialogStyles =
        "<style>\r\n" +
        "    .doctags {\r\n" +
        "        height: 300px;\r\n" +
        "    }\r\n\r\n" +
        "    .k-multiselect-wrap {\r\n" +
        "        max-height: 150px;\r\n" +
        "        overflow-y: auto;\r\n" +
        "    }\r\n\r\n" +
        "</style>\r\n\r\n";

    [Parameter]
    public ZoneSelectionBatchViewModel ViewModel { get; set; }

    [Inject]
    IStringLocalizer<ZoneSelectionBatch> L { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A null ViewModel counts as closed as well, so the dialog stays hidden until a dialog
        // view model is assigned.
        var isOpen = ViewModel?.DocumentTagDialogVm != null;

        builder.AddMarkupContent(0, DialogStyles);

        builder.OpenElement(1, "div");
        // The wrapper is always rendered and only its class and display style change. The element
        // therefore stays in the DOM while the dialog is closed.
        builder.AddAttribute(2, "class", "k-dialog-wrapper " + (isOpen ? "popupvisible" : ""));
        builder.AddAttribute(3, "style", "display: " + (isOpen ? "block" : "none") + ";");
        builder.AddMarkupContent(4, "<div class=\"k-overlay\"></div>\r\n    ");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "k-window k-centered");
        builder.AddAttribute(7, "style", "width: 600px;");

        // Sequence numbers must stay constant for each call site so Blazor's diff can match nodes
        // between renders. The header uses 8–18, the body 20–55 and the footer 57–67, with 19 and
        // 56 used for the separators between them. New elements need numbers not already in use.
        BuildHeader(builder);
        builder.AddMarkupContent(19, "\r\n\r\n        <div class=\"hl\"></div>\r\n\r\n        ");
        BuildBody(builder);
        builder.AddMarkupContent(56, "\r\n\r\n        <div class=\"hl\"></div>\r\n\r\n        ");
        BuildFooter(builder);

        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "windowheader");

        builder.OpenElement(10, "div");
        builder.AddContent(11, L["DocumentTags_Title"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(12, "\r\n            ");

        builder.OpenElement(13, "button");
        builder.AddAttribute(14, "class", "iconbutton btnwindowclose");
        builder.AddAttribute(15, "style", "margin-left:auto;");
        builder.AddAttribute(16, "title", L["Button_Cancel_ToolTip"].Value);
        // Closing just drops the dialog view model. The callback is created with this as receiver,
        // so the component re-renders afterwards, isOpen becomes false and the body content
        // disappears.
        builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.DocumentTagDialogVm = null));
        builder.AddMarkupContent(18, "<svg class=\"icon\" style=\"width: 36px; height: 36px;\"><use xlink:href=\"#icon-windowclose\"></use></svg>");
        builder.CloseElement();

        builder.CloseElement();
    }

    private void BuildBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "windowbody");
        builder.AddAttribute(22, "style", "display: flex; flex-direction: column; height:300px");

        // The body's inner content exists only while the dialog is open, so the windowbody div is
        // empty when it is closed.
        if (ViewModel != null && ViewModel.DocumentTagDialogVm != null)
        {
            var dialog = ViewModel.DocumentTagDialogVm;

            builder.OpenElement(23, "span");
            builder.AddAttribute(24, "class", "windowbodyheader");
            builder.AddContent(25, L["Tags"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(26, "\r\n                ");

            // Data supplies the tags that can be chosen, and Value is the list of tags currently
            // selected.
            builder.OpenComponent<TelerikMultiSelect<string, string>>(27);
            builder.AddComponentParameter(28, "Class", "doctags");
            builder.AddComponentParameter(29, "Width", "550");
            builder.AddComponentParameter(30, "Data", dialog.Items);
            builder.AddComponentParameter(31, "Placeholder", L["Message_SelectTags"].Value);
            builder.AddComponentParameter(32, "Value", dialog.Tags);
            // ValueChanged writes the new selection list back onto the dialog view model.
            // ValueExpression identifies that same property to the component, as @bind-Value would
            // generate.
            builder.AddComponentParameter(33, "ValueChanged",
                EventCallback.Factory.Create<List<string>>(this, value => ViewModel.DocumentTagDialogVm.Tags = value));
            builder.AddComponentParameter(34, "ValueExpression",
                (Expression<Func<List<string>>>)(() => ViewModel.DocumentTagDialogVm.Tags));
            // Each item is rendered as plain text. Sequence 36 belongs to the nested fragment's
            // own builder and does not clash with the outer numbering.
            builder.AddComponentParameter(35, "ItemTemplate",
                (RenderFragment<string>)(item => itemBuilder => itemBuilder.AddContent(36, item)));
            builder.CloseComponent();

            builder.OpenElement(37, "span");
            builder.AddAttribute(38, "class", "windowbodyheader");
            builder.AddContent(39, L["FreeText"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(40, "\r\n                ");

            builder.OpenElement(41, "div");

            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "style", "float:left; width:500px;");
            builder.OpenComponent<TelerikTextBox>(44);
            builder.AddComponentParameter(45, "Width", "500px");
            builder.AddComponentParameter(46, "Title", L["FreeText_ToolTip"].Value);
            builder.AddComponentParameter(47, "Value", dialog.DescriptionValue);
            builder.AddComponentParameter(48, "ValueChanged",
                EventCallback.Factory.Create<string>(this, value => ViewModel.DocumentTagDialogVm.DescriptionValue = value));
            builder.AddComponentParameter(49, "ValueExpression",
                (Expression<Func<string>>)(() => ViewModel.DocumentTagDialogVm.DescriptionValue));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(50, "\r\n                    ");

            builder.OpenElement(51, "button");
            builder.AddAttribute(52, "class", "iconbutton btnwindowclose");
            builder.AddAttribute(53, "style", "margin-left:auto");
            // AddFreeText is called on the dialog view model, and StateHasChanged then asks for a
            // re-render so the multiselect and text box show whatever that call changed.
            builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                ViewModel.DocumentTagDialogVm.AddFreeText();
                StateHasChanged();
            }));
            builder.AddMarkupContent(55, "<svg class=\"icon\" style=\"width: 24px; height: 24px; fill:#aaa;\"><use xlink:href=\"#icon-add\"></use></svg>");
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void BuildFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(57, "div");
        builder.AddAttribute(58, "class", "windowfooter");

        builder.OpenElement(59, "button");
        builder.AddAttribute(60, "class", "btn btnsecondary btnpreventprop");
        // Cancel discards the dialog by nulling its view model, and this component writes nothing
        // back anywhere.
        builder.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.DocumentTagDialogVm = null));
        builder.AddContent(62, L["Button_Cancel"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(63, "\r\n            ");

        builder.OpenElement(64, "button");
        builder.AddAttribute(65, "class", "btn btnprimary btnpreventprop");
        // Save hands control to the CloseAction supplied with the dialog view model. This
        // component does not clear DocumentTagDialogVm itself, so whether the dialog closes after
        // saving depends on that action.
        builder.AddAttribute(66, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.DocumentTagDialogVm.CloseAction.Invoke()));
        builder.AddContent(67, L["Button_Save"].Value);
        builder.CloseElement();

        builder.CloseElement();
    }
}
