/*
 * Builds a modal dashboard-settings dialog by hand, always rendering its markup and switching it
 * between shown and hidden through the page's IsSettingsVisible flag. The dialog reads and writes
 * state on the Page parameter and its ViewModel. The close button clears the visibility flag, a
 * button adds a tile to the selected dashboard, and a checkbox toggles dashboard edit mode when
 * the view model allows it. Page must be set before the first render, because the method
 * dereferences it right away.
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
public class DashboardSettingsDialog : ComponentBase
{
    [Parameter] public DashboardPage Page { get; set; } = null!;

    [Inject] private IStringLocalizer<DashboardPage> L { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "k-dialog-wrapper");
        // The dialog is hidden with display:none rather than left out, so its elements stay in the
        // render tree between openings.
        builder.AddAttribute(2, "style", "display: " + (Page.IsSettingsVisible ? "block" : "none") + ";");
        builder.AddMarkupContent(3, "<div class=\"k-overlay\"></div>");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "k-window k-centered");
        builder.AddAttribute(6, "style", "width: 540px;");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "windowheader");
        builder.AddMarkupContent(9, "<div>Edit dashboard settings</div>");
        builder.OpenElement(10, "button");
        builder.AddAttribute(11, "class", "iconbutton btnwindowclose");
        builder.AddAttribute(12, "style", "margin-left:auto;");
        builder.AddAttribute(13, "title", L["Button_Cancel_ToolTip"].Value);
        // Creating the callback with this as receiver makes this component re-render after the
        // click, so the new IsSettingsVisible value takes effect in the style attribute above.
        builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Page.IsSettingsVisible = false));
        builder.AddMarkupContent(15, "<svg class=\"icon\" style=\"width: 36px; height: 36px;\"><use xlink:href=\"#icon-windowclose\"></use></svg>");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(16, "<div class=\"hl\"></div>");

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "windowbody");
        builder.OpenElement(19, "button");
        builder.AddAttribute(20, "class", "btn btnprimary");
        builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
        {
            Page.ViewModel.SelectedDashboard.AddTile();
            // The view model's StateHasChanged delegate is invoked after AddTile so that whatever
            // it is wired to re-renders with the new tile, beyond this dialog's own re-render.
            Page.ViewModel.StateHasChanged.Invoke();
        }));
        builder.AddContent(22, "Add new tile");
        builder.CloseElement();

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "mt-sm");
        builder.OpenComponent<TelerikCheckBox<bool>>(26);
        builder.AddComponentParameter(27, "Enabled", Page.ViewModel.CanDashboardEditMode);
        builder.AddComponentParameter(28, "Id", "chkeditmode");
        builder.AddComponentParameter(29, "Value", Page.ViewModel.IsDashboardEditMode);
        builder.AddComponentParameter(30, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => Page.ViewModel.IsDashboardEditMode = value));
        // Value, ValueChanged and ValueExpression together form a two-way binding on
        // IsDashboardEditMode, and ValueExpression tells the checkbox which property it is bound
        // to.
        builder.AddComponentParameter(31, "ValueExpression", (Expression<Func<bool>>)(() => Page.ViewModel.IsDashboardEditMode));
        builder.CloseComponent();
        builder.OpenElement(33, "label");
        // The label gets the disabled style whenever the checkbox is disabled, so the two look
        // alike; its for attribute matches the checkbox Id "chkeditmode".
        builder.AddAttribute(34, "class", !Page.ViewModel.CanDashboardEditMode ? "k-state-disabled" : string.Empty);
        builder.AddAttribute(35, "for", "chkeditmode");
        builder.AddContent(36, "Enable dashboard editing");
        builder.CloseElement();
        // Closes the mt-sm wrapper, then the window body; after the trailing rule, the final two
        // closes end the window and then the dialog wrapper.
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(37, "<div class=\"hl\"></div>");
        builder.CloseElement();
        builder.CloseElement();
    }
}
