using System.Globalization;
using CyteNix.Pages;
using Telerik.DataSource;

namespace CyteNix.Services
{
    /// <summary>
    /// Turns the grid's filter and sort descriptors into the FilterCondition and SortCondition
    /// lists the process queries take. Descriptors on members outside the allowed set are dropped.
    /// </summary>
    public static class TelerikFilterTranslator
    {
        /// <summary>
        /// Grid members whose query field name is not the member name in lower case.
        /// </summary>
        private static readonly Dictionary<string, string> FieldNames = new(StringComparer.OrdinalIgnoreCase)
        {
            ["ExternalProcessNote"] = "note",
            ["UserCreation"] = "user",
            ["ProcessTagDescription"] = "processtagdesc",
            ["ActivityStateString"] = "activitystate",
        };

        public static List<FilterCondition> ToFilterConditions(IEnumerable<IFilterDescriptor> filters, HashSet<string> allowedMembers)
        {
            var result = new List<FilterCondition>();
            foreach (var filter in filters ?? Enumerable.Empty<IFilterDescriptor>())
            {
                if (filter is CompositeFilterDescriptor composite)
                {
                    var parts = ToFilterConditions(composite.FilterDescriptors, allowedMembers);
                    if (composite.LogicalOperator == FilterCompositionLogicalOperator.And)
                    {
                        result.AddRange(parts);
                    }
                    // A condition holds one OrCondition, so an "or" of up to two descriptors is
                    // kept; one that lost a part would match too little and is dropped.
                    else if (parts.Count > 0 && parts.Count <= 2 && parts.Count == composite.FilterDescriptors.Count)
                    {
                        parts[0].OrCondition = parts.Count == 2 ? parts[1] : null;
                        result.Add(parts[0]);
                    }
                }
                else if (filter is FilterDescriptor descriptor && descriptor.Member != null && allowedMembers.Contains(descriptor.Member))
                {
                    result.Add(ToFilterCondition(descriptor));
                }
            }
            return result;
        }

        public static List<SortCondition> ToSortConditions(IEnumerable<SortDescriptor> sorts, HashSet<string> allowedMembers)
        {
            return (sorts ?? Enumerable.Empty<SortDescriptor>())
                .Where(p => p.Member != null && allowedMembers.Contains(p.Member))
                .Select(p => new SortCondition(ToFieldName(p.Member), p.SortDirection == ListSortDirection.Descending))
                .ToList();
        }

        /// <summary>
        /// "Is null" and "is empty" become the "null" value the queries read as an empty field.
        /// Dates are written so that a date without time still covers its whole day.
        /// </summary>
        private static FilterCondition ToFilterCondition(FilterDescriptor descriptor)
        {
            var condition = descriptor.Operator switch
            {
                FilterOperator.IsEqualTo or FilterOperator.IsNull or FilterOperator.IsEmpty => FilterCondition.Conditions.Equal,
                FilterOperator.IsNotEqualTo or FilterOperator.DoesNotContain or FilterOperator.IsNotNull or FilterOperator.IsNotEmpty => FilterCondition.Conditions.NotEqual,
                FilterOperator.StartsWith => FilterCondition.Conditions.StartsWith,
                FilterOperator.EndsWith => FilterCondition.Conditions.EndsWith,
                FilterOperator.IsGreaterThan or FilterOperator.IsGreaterThanOrEqualTo => FilterCondition.Conditions.GreaterOrEqual,
                FilterOperator.IsLessThan or FilterOperator.IsLessThanOrEqualTo => FilterCondition.Conditions.LessOrEqual,
                _ => FilterCondition.Conditions.Contains
            };
            string value = descriptor.Operator is FilterOperator.IsNull or FilterOperator.IsEmpty or FilterOperator.IsNotNull or FilterOperator.IsNotEmpty
                ? "null"
                : descriptor.Value is DateTime date ? date.ToString("o", CultureInfo.InvariantCulture) : Convert.ToString(descriptor.Value, CultureInfo.InvariantCulture);
            return new FilterCondition(ToFieldName(descriptor.Member), value, condition);
        }

        private static string ToFieldName(string member)
        {
            return FieldNames.TryGetValue(member, out var fieldName) ? fieldName : member.ToLowerInvariant();
        }
    }
}
