/*
 * Renders a two-condition text filter menu for a Telerik grid column and writes the user's choices
 * straight into the composite filter descriptor supplied by the grid. Every bound property reads
 * and writes through GetDescriptor, which makes sure the composite holds enough child descriptors,
 * forces them to string type and limits their operator to Contains, StartsWith or EndsWith.
 * Because the getters run during rendering, the first render already adds any missing children to
 * the shared collection and normalizes them, before the user changes anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Telerik.DataSource;
using Telerik.Blazor.Components;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using CyteNix.Pages;

namespace CyteNix.Shared
{
    /// <summary>
    /// Only authorized users can use the component, which builds its markup by hand instead of from
    /// a Razor template.
    /// </summary>
    [Authorize]
    public class TextFilterMenu : ComponentBase
    {
        /// <summary>
        /// The sequence numbers are fixed constants so Blazor's diffing can match the same frames
        /// across renders. Inserting a frame means renumbering the frames that follow it.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "octo-filter-menu");

            builder.OpenComponent<TelerikDropDownList<OperatorOption, FilterOperator>>(2);
            builder.AddComponentParameter(3, "Data", (IEnumerable<OperatorOption>)OperatorOptions);
            builder.AddComponentParameter(4, "TextField", "Text");
            builder.AddComponentParameter(5, "ValueField", "Value");
            builder.AddComponentParameter(6, "Width", "100%");
            // Reading Operator1 calls GetDescriptor(0), so this render step can add the first
            // child descriptor.
            builder.AddComponentParameter(7, "Value", Operator1);
            builder.AddComponentParameter(8, "ValueChanged",
                EventCallback.Factory.Create<FilterOperator>(this, value => Operator1 = value));
            // ValueExpression identifies the bound member, which Blazor input components expect
            // alongside Value and ValueChanged for two-way binding.
            builder.AddComponentParameter(9, "ValueExpression",
                (Expression<Func<FilterOperator>>)(() => Operator1));
            builder.CloseComponent();
            builder.AddMarkupContent(10, "\r\n    ");

            builder.OpenComponent<TelerikTextBox>(11);
            builder.AddComponentParameter(12, "Width", "100%");
            builder.AddComponentParameter(13, "Value", Value1);
            builder.AddComponentParameter(14, "ValueChanged",
                EventCallback.Factory.Create<string>(this, value => Value1 = value));
            builder.AddComponentParameter(15, "ValueExpression",
                (Expression<Func<string?>>)(() => Value1));
            builder.CloseComponent();
            builder.AddMarkupContent(16, "\r\n\r\n    ");

            // This list chooses how the two conditions combine, stored on the composite
            // descriptor, not on either child.
            builder.OpenComponent<TelerikDropDownList<LogicOption, FilterCompositionLogicalOperator>>(17);
            builder.AddComponentParameter(18, "Data", (IEnumerable<LogicOption>)LogicOptions);
            builder.AddComponentParameter(19, "TextField", "Text");
            builder.AddComponentParameter(20, "ValueField", "Value");
            builder.AddComponentParameter(21, "Width", "100%");
            builder.AddComponentParameter(22, "Class", "octo-filter-logic");
            builder.AddComponentParameter(23, "Value", Logic);
            builder.AddComponentParameter(24, "ValueChanged",
                EventCallback.Factory.Create<FilterCompositionLogicalOperator>(this, value => Logic = value));
            builder.AddComponentParameter(25, "ValueExpression",
                (Expression<Func<FilterCompositionLogicalOperator>>)(() => Logic));
            builder.CloseComponent();
            builder.AddMarkupContent(26, "\r\n\r\n    ");

            builder.OpenComponent<TelerikDropDownList<OperatorOption, FilterOperator>>(27);
            builder.AddComponentParameter(28, "Data", (IEnumerable<OperatorOption>)OperatorOptions);
            builder.AddComponentParameter(29, "TextField", "Text");
            builder.AddComponentParameter(30, "ValueField", "Value");
            builder.AddComponentParameter(31, "Width", "100%");
            builder.AddComponentParameter(32, "Value", Operator2);
            builder.AddComponentParameter(33, "ValueChanged",
                EventCallback.Factory.Create<FilterOperator>(this, value => Operator2 = value));
            builder.AddComponentParameter(34, "ValueExpression",
                (Expression<Func<FilterOperator>>)(() => Operator2));
            builder.CloseComponent();
            builder.AddMarkupContent(35, "\r\n    ");

            builder.OpenComponent<TelerikTextBox>(36);
            builder.AddComponentParameter(37, "Width", "100%");
            builder.AddComponentParameter(38, "Value", Value2);
            builder.AddComponentParameter(39, "ValueChanged",
                EventCallback.Factory.Create<string>(this, value => Value2 = value));
            builder.AddComponentParameter(40, "ValueExpression",
                (Expression<Func<string?>>)(() => Value2));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Must be set by the parent grid. Every bound property dereferences
        /// FilterContext.FilterDescriptor without a null check.
        /// </summary>
        [Parameter] public FilterMenuTemplateContext FilterContext { get; set; } = null!;

        /// <summary>
        /// A new list with freshly localized texts is built on each read, and each render reads it
        /// twice.
        /// </summary>
        private List<OperatorOption> OperatorOptions => new()
        {
            new OperatorOption(FilterOperator.Contains, L["Filter_Contains"]),
            new OperatorOption(FilterOperator.StartsWith, L["Filter_StartsWith"]),
            new OperatorOption(FilterOperator.EndsWith, L["Filter_EndsWith"])
        };

        private List<LogicOption> LogicOptions => new()
        {
            new LogicOption(FilterCompositionLogicalOperator.And, L["Filter_And"]),
            new LogicOption(FilterCompositionLogicalOperator.Or, L["Filter_Or"])
        };

        private FilterDescriptor First => GetDescriptor(0);
        private FilterDescriptor Second => GetDescriptor(1);

        private FilterOperator Operator1
        {
            get => First.Operator;
            set => First.Operator = value;
        }

        private FilterOperator Operator2
        {
            get => Second.Operator;
            set => Second.Operator = value;
        }

        private string? Value1
        {
            get => First.Value as string;
            // Blank or whitespace input clears the condition by storing null, and other input is
            // trimmed. For example, "  abc " is stored as "abc" and "   " as null.
            set => First.Value = string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }

        private string? Value2
        {
            get => Second.Value as string;
            set => Second.Value = string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }

        /// <summary>
        /// Reads and writes the And/Or operator on the composite descriptor that holds both
        /// conditions.
        /// </summary>
        private FilterCompositionLogicalOperator Logic
        {
            get => FilterContext.FilterDescriptor.LogicalOperator;
            set => FilterContext.FilterDescriptor.LogicalOperator = value;
        }

        /// <summary>
        /// Returns the child descriptor at index, first adding children until the collection holds
        /// index + 1 entries.
        /// </summary>
        private FilterDescriptor GetDescriptor(int index)
        {
            var filters = FilterContext.FilterDescriptor.FilterDescriptors;

            while (filters.Count <= index)
            {
                // New children copy Member from the first existing FilterDescriptor. For example,
                // one child on "Name" with index 1 adds a second child on "Name". If the
                // collection starts empty, that template is null and Member stays null.
                var template = filters.OfType<FilterDescriptor>().FirstOrDefault();
                filters.Add(new FilterDescriptor
                {
                    Member = template?.Member,
                    MemberType = typeof(string),
                    Operator = FilterOperator.Contains
                });
            }

            // The entry at index must be a FilterDescriptor, because any other descriptor type
            // fails this cast.
            var descriptor = (FilterDescriptor)filters[index];
            // MemberType is forced to string on every call, including for descriptors the grid
            // created.
            descriptor.MemberType = typeof(string);

            // Any operator outside the three offered in the dropdown is replaced by Contains. This
            // keeps the dropdown's value among its options.
            if (descriptor.Operator != FilterOperator.Contains &&
                descriptor.Operator != FilterOperator.StartsWith &&
                descriptor.Operator != FilterOperator.EndsWith)
            {
                descriptor.Operator = FilterOperator.Contains;
            }

            return descriptor;
        }

        /// <summary>
        /// Option texts are looked up by key from the localizer resources tied to Pages.Index.
        /// </summary>
        [Inject]
        private IStringLocalizer<Pages.Index> L { get; set; } = null!;

        /// <summary>
        /// Its property names must stay Value and Text, because the dropdowns find them by the
        /// TextField and ValueField strings.
        /// </summary>
        private class OperatorOption
        {
            public OperatorOption(FilterOperator value, string text)
            {
                Value = value;
                Text = text;
            }

            public FilterOperator Value { get; set; }

            public string Text { get; set; }
        }

        /// <summary>
        /// Pairs a logical operator with its localized label for the And/Or dropdown, following the
        /// same Value and Text naming rule.
        /// </summary>
        private class LogicOption
        {
            public LogicOption(FilterCompositionLogicalOperator value, string text)
            {
                Value = value;
                Text = text;
            }

            public FilterCompositionLogicalOperator Value { get; set; }

            public string Text { get; set; }
        }
    }
}
