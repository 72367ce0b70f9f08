/*
 * Draws a dropdown in a grid column's filter menu and binds it to the menu's composite filter.
 * Reads and writes of the selection both go through Descriptor, which makes sure the composite
 * holds a string IsEqualTo descriptor. Picking an option stores its Value as that descriptor's
 * value.
 */
using System;
using System.Collections.Generic;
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
/// Filter menu content offering a fixed list of options: the chosen option's Value becomes the
/// value of one IsEqualTo descriptor on the column.
/// </summary>
[Authorize]
public class SelectFilterMenu : ComponentBase
{
    [Parameter]
    public FilterMenuTemplateContext FilterContext { get; set; }

    [Parameter]
    public List<SelectFilterOption> Options { get; set; }

    /// <summary>
    /// Reading it also creates the descriptor when it is missing. A value that is not a string
    /// reads as null, so the list then shows its default text.
    /// </summary>
    private string Value
    {
        get => Descriptor.Value as string;
        set => Descriptor.Value = value;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "octo-filter-menu");
        builder.OpenComponent<TelerikDropDownList<SelectFilterOption, string>>(2);
        builder.AddComponentParameter(3, "Data", (IEnumerable<SelectFilterOption>)Options);
        builder.AddComponentParameter(4, "TextField", "Text");
        builder.AddComponentParameter(5, "ValueField", "Value");
        // Shown while Value is null, that is, while no option is chosen.
        builder.AddComponentParameter(6, "DefaultText", L["Filter_Select"].Value);
        builder.AddComponentParameter(7, "Width", "100%");
        builder.AddComponentParameter(8, "Value", Value);
        // ValueChanged together with ValueExpression makes the binding two-way, so each pick is
        // written straight into the descriptor.
        builder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Value = value));
        builder.AddComponentParameter(10, "ValueExpression", (Expression<Func<string>>)(() => Value));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// The composite's first simple descriptor, added when missing, always a string equality.
    /// </summary>
    private FilterDescriptor Descriptor
    {
        get
        {
            var filters = FilterContext.FilterDescriptor.FilterDescriptors;
            var desc = filters.OfType<FilterDescriptor>().FirstOrDefault();
            if (desc == null)
            {
                desc = new FilterDescriptor();
                filters.Add(desc);
            }
            // Type and operator are reset on every read, so an existing descriptor with another
            // type or operator becomes a string equality.
            desc.MemberType = typeof(string);
            desc.Operator = FilterOperator.IsEqualTo;
            return desc;
        }
    }

    [Inject]
    private IStringLocalizer<CyteNix.Pages.Index> L { get; set; }
}
