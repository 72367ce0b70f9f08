/*
 * Builds a modal dialog for editing a single tile, shown while the page's EditTileDialogVm is set
 * and hidden when it is null. That property drives both opening and closing: the header and footer
 * buttons set it back to null, and the chart-type drop-down reads and writes ChartType on it. The
 * ViewModel parameter holds the DashboardPage itself, so the dialog state and RefreshPage both
 * live on the page.
 */
using System;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using CyteNix.Shared;
using Telerik.Blazor.Components;

namespace CyteNix.Pages.Dashboard.Components;

[Authorize]
public class EditTileDialog : ComponentBase
{
    [Parameter] public DashboardPage ViewModel { get; set; } = null!;

    [Inject] private IStringLocalizer<DashboardPage> L { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "k-dialog-wrapper");
        // Visibility follows EditTileDialogVm: any non-null value shows the dialog and null hides
        // it, while the markup stays in the tree either way.
        builder.AddAttribute(2, "style", "display: " + (ViewModel?.EditTileDialogVm != null ? "block" : "none") + ";");
        builder.AddMarkupContent(3, "<div class=\"k-overlay\"></div>");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "k-window k-centered");
        builder.AddAttribute(6, "style", "width: 540px;");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "windowheader");
        builder.AddMarkupContent(9, "<div>Edit tile settings</div>");
        builder.OpenElement(10, "button");
        builder.AddAttribute(11, "class", "iconbutton btnwindowclose");
        builder.AddAttribute(12, "style", "margin-left:auto;");
        builder.AddAttribute(13, "title", L["Button_Cancel_ToolTip"].Value);
        builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
        {
            // After clearing the dialog state, the header close also calls RefreshPage, so the
            // page is asked to redraw as well as this component.
            ViewModel.EditTileDialogVm = null;
            ViewModel.RefreshPage();
        }));
        builder.AddMarkupContent(15, "<svg class=\"icon\" style=\"width: 36px; height: 36px;\"><use xlink:href=\"#icon-windowclose\"></use></svg>");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(16, "<div class=\"hl\"></div>");

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "windowbody");
        // The drop-down is rendered only while dialog state exists, because its bindings read and
        // write EditTileDialogVm; the sequence numbers inside the branch stay fixed, so the diff
        // can add or drop the whole block as one unit.
        if (ViewModel.EditTileDialogVm != null)
        {
            // Both the items and the value of the drop-down are strings: ChartTypesList supplies
            // the choices, and ValueChanged writes the chosen one straight back to ChartType.
            builder.OpenComponent<TelerikDropDownList<string, string>>(19);
            builder.AddComponentParameter(20, "Data", ViewModel.EditTileDialogVm.ChartTypesList);
            builder.AddComponentParameter(21, "Width", "120px");
            builder.AddComponentParameter(22, "Value", ViewModel.EditTileDialogVm.ChartType);
            builder.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ViewModel.EditTileDialogVm.ChartType = value));
            builder.AddComponentParameter(24, "ValueExpression", (Expression<Func<string>>)(() => ViewModel.EditTileDialogVm.ChartType));
            builder.CloseComponent();
        }
        builder.OpenElement(25, "span");
        builder.AddAttribute(26, "class", "windowbodyheader");
        builder.AddContent(27, L["Notes"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(28, "<div class=\"hl\"></div>");

        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "windowfooter");
        builder.OpenElement(31, "button");
        builder.AddAttribute(32, "class", "btn btnprimary");
        // The footer button only clears EditTileDialogVm; because the callback's receiver is this
        // component, it re-renders and the wrapper switches to display:none.
        builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.EditTileDialogVm = null));
        builder.AddContent(34, "Close");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }
}
