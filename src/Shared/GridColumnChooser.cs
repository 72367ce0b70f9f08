/*
 * Shows a toggle button that opens a panel for ticking, unticking and reordering grid columns,
 * then reports the result to the parent through callbacks. Opening the panel rebuilds Items from
 * the AvailableColumns and SelectedColumns parameters. Checkbox changes and Move edit only that
 * local list, so closing without Apply discards them, and the next opening starts again from the
 * parameters. ApplyAsync passes the ticked ids to OnApply in panel order. ResetAsync only closes
 * the panel and raises OnReset, leaving the parent to supply new parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Telerik.Blazor.Components;

namespace CyteNix.Shared;

/// <summary>
/// Kolomkiezer als Blazor-component: knop die een popup open/dicht zet, met
/// kolommen aanvinken, omhoog/omlaag verplaatsen, Toepassen en Reset.
/// </summary>
[Authorize]
public class GridColumnChooser : ComponentBase
{
    /// <summary>
    /// Every column that can be offered; lookups match on Id.
    /// </summary>
    [Parameter]
    public List<GridColumnOption> AvailableColumns { get; set; } = new();

    /// <summary>
    /// Ids in display order; an id with no matching available column is dropped when the panel
    /// opens.
    /// </summary>
    [Parameter]
    public List<int> SelectedColumns { get; set; } = new();

    /// <summary>
    /// Part of each checkbox element id, so choosers with different GridId values produce distinct
    /// ids.
    /// </summary>
    [Parameter]
    public string GridId { get; set; } = "grid";

    /// <summary>
    /// Receives ticked ids in panel order; it is never invoked with an empty list.
    /// </summary>
    [Parameter]
    public EventCallback<List<int>> OnApply { get; set; }

    [Parameter]
    public EventCallback OnReset { get; set; }

    private bool IsOpen { get; set; }

    /// <summary>
    /// Working copy shown while the panel is open; it is not written back to SelectedColumns.
    /// </summary>
    private List<ChooserItem> Items { get; set; } = new();

    private class ChooserItem
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public bool Selected { get; set; }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "column-chooser-wrapper");

        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "class", "btn " + (IsOpen ? "btnprimary" : "btnsecondary"));
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Toggle));
        builder.OpenElement(5, "span");
        builder.AddContent(6, L["Columns_Title"].Value);
        builder.CloseElement();
        builder.CloseElement();

        if (IsOpen)
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "column-chooser-panel");

            for (int i = 0; i < Items.Count; i++)
            {
                // Copying the loop variable gives each Move lambda its own index; capturing i
                // would make every button use its final value, Items.Count.
                int index = i;
                var item = Items[index];
                // For GridId "orders" and Id 3 this gives "colchk_orders_3", which the label's for
                // attribute then targets.
                string checkboxId = $"colchk_{GridId}_{item.Id}";

                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "column-chooser-row");

                builder.OpenComponent<TelerikCheckBox<bool>>(11);
                builder.AddComponentParameter(12, "Id", checkboxId);
                builder.AddComponentParameter(13, "Value", item.Selected);
                // Ticking sets Selected on the ChooserItem in Items only; the parent sees it after
                // Apply.
                builder.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => item.Selected = value));
                builder.AddComponentParameter(15, "ValueExpression", (Expression<Func<bool>>)(() => item.Selected));
                builder.CloseComponent();
                builder.AddMarkupContent(16, "\r\n                    ");

                builder.OpenElement(17, "label");
                builder.AddAttribute(18, "for", checkboxId);
                builder.AddContent(19, item.Title);
                builder.CloseElement();
                builder.AddMarkupContent(20, "\r\n                    ");

                builder.OpenElement(21, "span");
                builder.AddAttribute(22, "class", "column-chooser-move");

                builder.OpenElement(23, "button");
                builder.AddAttribute(24, "type", "button");
                // The first row cannot move up and the last row cannot move down.
                builder.AddAttribute(25, "disabled", index == 0);
                builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Move(index, -1)));
                builder.AddContent(27, "^");
                builder.CloseElement();
                builder.AddMarkupContent(28, "\r\n                        ");

                builder.OpenElement(29, "button");
                builder.AddAttribute(30, "type", "button");
                builder.AddAttribute(31, "disabled", index == Items.Count - 1);
                builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Move(index, 1)));
                builder.AddContent(33, "v");
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "column-chooser-buttons");

            builder.OpenElement(36, "button");
            builder.AddAttribute(37, "class", "btn btnprimary");
            builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ApplyAsync));
            builder.AddContent(39, L["Button_Apply"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(40, "\r\n                ");

            builder.OpenElement(41, "button");
            builder.AddAttribute(42, "class", "btn btnsecondary");
            builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetAsync));
            builder.AddContent(44, L["Button_Reset"].Value);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Closing returns at once and leaves Items stale, because every opening rebuilds it. With
    /// available ids 1, 2, 3, 4 and selected [3, 1, 9], Items becomes 3 and 1 ticked, then 2 and 4
    /// unticked; 9 has no match and is dropped.
    /// </summary>
    private void Toggle()
    {
        IsOpen = !IsOpen;

        if (!IsOpen)
        {
            return;
        }

        // Geselecteerde kolommen eerst (in huidige volgorde), dan de overige
        // beschikbare kolommen zonder selectie.
        Items = SelectedColumns
            .Select(id => AvailableColumns.FirstOrDefault(c => c.Id == id))
            .Where(c => c != null)
            .Select(c => new ChooserItem { Id = c.Id, Title = c.Title, Selected = true })
            .ToList();

        Items.AddRange(AvailableColumns
            .Where(c => !SelectedColumns.Contains(c.Id))
            .Select(c => new ChooserItem { Id = c.Id, Title = c.Title, Selected = false }));
    }

    /// <summary>
    /// Swaps the row with its neighbour. The range check repeats the disabled-button rule, so
    /// Move(2, 1) on three rows gives target 3, which equals Count, and nothing changes.
    /// </summary>
    private void Move(int index, int delta)
    {
        int target = index + delta;
        if (target < 0 || target >= Items.Count)
        {
            return;
        }

        var tmp = Items[index];
        Items[index] = Items[target];
        Items[target] = tmp;
    }

    /// <summary>
    /// With nothing ticked it returns with the panel still open and no callback. Otherwise IsOpen
    /// is cleared before awaiting, so the next render after the callback hides the panel.
    /// </summary>
    private async Task ApplyAsync()
    {
        var selected = Items.Where(p => p.Selected).Select(p => p.Id).ToList();

        if (selected.Count == 0)
        {
            return;
        }

        IsOpen = false;

        await OnApply.InvokeAsync(selected);
    }

    /// <summary>
    /// Items is left as it is here; the next opening rebuilds it from whatever SelectedColumns the
    /// parent then passes in.
    /// </summary>
    private async Task ResetAsync()
    {
        IsOpen = false;

        await OnReset.InvokeAsync();
    }

    /// <summary>
    /// The button and panel labels are looked up in the resources keyed to the Index page.
    /// </summary>
    [Inject]
    private IStringLocalizer<CyteNix.Pages.Index> L { get; set; }
}
