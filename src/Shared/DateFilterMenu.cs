/*
 * Renders the body of a Telerik grid filter menu as two date pickers, a "from" and an "until"
 * bound, each two-way bound to one simple descriptor inside the context's composite filter
 * descriptor. Value1 and Value2 read and write the Value of the descriptors at index 0 and 1.
 * GetDescriptor creates those descriptors on first access, so rendering alone fills the composite
 * with two descriptors joined by And. Picking a date writes straight into the descriptor that the
 * grid's filter menu holds.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Telerik.Blazor.Components;
using Telerik.DataSource;

namespace CyteNix.Shared;

/// <summary>
/// Custom Telerik filter menu-inhoud: twee afzonderlijke datepickers (van / tot),
/// gebonden aan twee descriptors (GreaterThanOrEqual / LessThanOrEqual).
/// </summary>
[Authorize]
public class DateFilterMenu : ComponentBase
{
    [Parameter]
    public FilterMenuTemplateContext FilterContext { get; set; }

    // De twee descriptors: van (>=) en tot (<=).
    private FilterDescriptor First => GetDescriptor(0, FilterOperator.IsGreaterThanOrEqualTo);
    private FilterDescriptor Second => GetDescriptor(1, FilterOperator.IsLessThanOrEqualTo);

    private DateTime? Value1
    {
        // The `as` cast yields null when the stored value is null or is not a DateTime, so the
        // picker then shows empty instead of throwing.
        get => First.Value as DateTime?;
        set => First.Value = value;
    }

    private DateTime? Value2
    {
        get => Second.Value as DateTime?;
        set => Second.Value = value;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "octo-filter-menu");

        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", "octo-filter-label");
        builder.AddContent(4, L["Filter_From"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(5, "\r\n    ");

        builder.OpenComponent<TelerikDatePicker<DateTime?>>(6);
        builder.AddComponentParameter(7, "Width", "100%");
        builder.AddComponentParameter(8, "Format", "dd/MM/yyyy");
        builder.AddComponentParameter(9, "Value", Value1);
        builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => Value1 = value));
        builder.AddComponentParameter(11, "ValueExpression", (Expression<Func<DateTime?>>)(() => Value1));
        builder.CloseComponent();
        builder.AddMarkupContent(12, "\r\n\r\n    ");

        builder.OpenElement(13, "label");
        builder.AddAttribute(14, "class", "octo-filter-label");
        builder.AddContent(15, L["Filter_Until"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(16, "\r\n    ");

        builder.OpenComponent<TelerikDatePicker<DateTime?>>(17);
        builder.AddComponentParameter(18, "Width", "100%");
        builder.AddComponentParameter(19, "Format", "dd/MM/yyyy");
        builder.AddComponentParameter(20, "Value", Value2);
        builder.AddComponentParameter(21, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => Value2 = value));
        builder.AddComponentParameter(22, "ValueExpression", (Expression<Func<DateTime?>>)(() => Value2));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// De composite filter bevat de descriptors in een collection; we zorgen
    /// dat er minstens <paramref name="index" />+1 simple filters bestaan.
    /// </summary>
    private FilterDescriptor GetDescriptor(int index, FilterOperator filterOperator)
    {
        var composite = FilterContext.FilterDescriptor;
        composite.LogicalOperator = FilterCompositionLogicalOperator.And;

        var filters = composite.FilterDescriptors;

        while (filters.Count <= index)
        {
            var existing = filters.OfType<FilterDescriptor>().FirstOrDefault();

            filters.Add(new FilterDescriptor
            {
                Member = existing?.Member,
                MemberType = typeof(DateTime),
                Operator = filterOperator
            });
        }

        // The cast throws InvalidCastException if the element at this index is not a simple
        // FilterDescriptor.
        var desc = (FilterDescriptor)filters[index];
        desc.MemberType = typeof(DateTime);
        desc.Operator = filterOperator;

        return desc;
    }

    /// <summary>
    /// Both label texts are looked up in the resources keyed to the Index page.
    /// </summary>
    [Inject]
    private IStringLocalizer<CyteNix.Pages.Index> L { get; set; }
}
