/*
 * Checks the JSON round trip of grid filter and sort state. Serialize turns composite filters or
 * sort descriptors into JSON, dropping empty conditions, and returns null when nothing remains.
 * Deserialize rebuilds descriptors but keeps only members in the allowed set, known operators and
 * parseable values. It returns an empty list for broken JSON or a JSON null instead of throwing.
 */
using CyteNix.Services;
using Telerik.DataSource;
using Xunit;

namespace CyteNix.Tests
{
    public class GridStateSerializerTests
    {
        /// <summary>
        /// The members that restored filters and sorts may name. Workflow is left out, so entries
        /// for it are dropped.
        /// </summary>
        private static readonly HashSet<string> Allowed = new() { "Account", "DateCreated", "ProcessId" };

        /// <summary>
        /// Builds a composite filter from the given conditions joined by one logical operator.
        /// </summary>
        private static CompositeFilterDescriptor Composite(FilterCompositionLogicalOperator logic, params FilterDescriptor[] filters)
        {
            var composite = new CompositeFilterDescriptor { LogicalOperator = logic };
            composite.FilterDescriptors.AddRange(filters);
            return composite;
        }

        [Fact]
        public void FiltersRoundTripWithoutEmptyConditions()
        {
            var from = new DateTime(2024, 3, 5, 10, 0, 0, DateTimeKind.Utc);
            // The whitespace-only StartsWith on Account is dropped, leaving Contains and EndsWith.
            // The date composite keeps its first value and an empty second condition. The
            // ProcessId composite has only a null value and disappears, so two composites come
            // back.
            var json = GridFilterStateSerializer.Serialize(new IFilterDescriptor[]
            {
                Composite(FilterCompositionLogicalOperator.Or,
                    new FilterDescriptor("Account", FilterOperator.StartsWith, "  "),
                    new FilterDescriptor("Account", FilterOperator.Contains, "acme"),
                    new FilterDescriptor("Account", FilterOperator.EndsWith, "bv")),
                Composite(FilterCompositionLogicalOperator.And,
                    new FilterDescriptor("DateCreated", FilterOperator.IsGreaterThanOrEqualTo, from),
                    new FilterDescriptor("DateCreated", FilterOperator.IsLessThanOrEqualTo, null)),
                Composite(FilterCompositionLogicalOperator.And, new FilterDescriptor("ProcessId", FilterOperator.IsEqualTo, null)),
            });

            var restored = GridFilterStateSerializer.Deserialize(json, Allowed).Cast<CompositeFilterDescriptor>().ToList();

            Assert.Equal(2, restored.Count);
            Assert.Equal(FilterCompositionLogicalOperator.Or, restored[0].LogicalOperator);
            var account = restored[0].FilterDescriptors.Cast<FilterDescriptor>().ToList();
            Assert.Equal(new object[] { "acme", "bv" }, account.Select(f => f.Value));
            Assert.Equal(new[] { FilterOperator.Contains, FilterOperator.EndsWith }, account.Select(f => f.Operator));
            Assert.All(account, f => Assert.Equal("Account", f.Member));
            // The empty second date condition comes back as an empty copy of the first.
            var date = restored[1].FilterDescriptors.Cast<FilterDescriptor>().ToList();
            Assert.Equal(from, date[0].Value);
            // The date keeps its UTC kind through the round trip, and the member type is restored
            // as DateTime.
            Assert.Equal(DateTimeKind.Utc, ((DateTime)date[0].Value).Kind);
            Assert.Equal(typeof(DateTime), date[0].MemberType);
            Assert.Equal(FilterOperator.IsGreaterThanOrEqualTo, date[1].Operator);
            Assert.Null(date[1].Value);

            // A state whose only condition is empty serializes to null, not to an empty array.
            Assert.Null(GridFilterStateSerializer.Serialize(new IFilterDescriptor[]
            {
                Composite(FilterCompositionLogicalOperator.And, new FilterDescriptor("Account", FilterOperator.Contains, "")),
            }));
        }

        [Fact]
        public void FiltersRestoreOnlyKnownOperatorsAndAllowedMembers()
        {
            // The five rows hold an unknown operator, a valid operator in lower case, a member not
            // allowed, a date that does not parse, and a valid first condition with unknown logic
            // and an unknown second operator. Only the last row survives, so operator names must
            // match in case.
            var json = "[{\"Member\":\"Account\",\"Operator1\":\"Bogus\",\"Value1\":\"a\"},"
                + "{\"Member\":\"Account\",\"Operator1\":\"contains\",\"Value1\":\"a\"},"
                + "{\"Member\":\"Workflow\",\"Operator1\":\"Contains\",\"Value1\":\"a\"},"
                + "{\"Member\":\"DateCreated\",\"Operator1\":\"IsEqualTo\",\"Value1\":\"not a date\",\"IsDate\":true},"
                + "{\"Member\":\"ProcessId\",\"Operator1\":\"IsEqualTo\",\"Value1\":\"12\",\"Logic\":\"xor\",\"Operator2\":\"Bogus\",\"Value2\":\"13\"}]";

            var restored = Assert.Single(GridFilterStateSerializer.Deserialize(json, Allowed).Cast<CompositeFilterDescriptor>());

            // The unknown logic falls back to And. The unknown second operator becomes IsEqualTo
            // with its value "13" dropped, which gives the values "12" and null.
            Assert.Equal(FilterCompositionLogicalOperator.And, restored.LogicalOperator);
            var filters = restored.FilterDescriptors.Cast<FilterDescriptor>().ToList();
            Assert.Equal(new object[] { "12", null }, filters.Select(f => f.Value));
            Assert.All(filters, f => Assert.Equal(FilterOperator.IsEqualTo, f.Operator));
            // Truncated JSON, and a JSON null with no allowed set, both give an empty result.
            Assert.Empty(GridFilterStateSerializer.Deserialize("[{\"Member\":", Allowed));
            Assert.Empty(GridFilterStateSerializer.Deserialize("null", null));
        }

        [Fact]
        public void SortsRoundTripInOrderAndRestoreLeniently()
        {
            // Blank and null sort entries are skipped, and the rest keep their order.
            var json = GridSortStateSerializer.Serialize(new[]
            {
                new SortDescriptor { Member = "DateCreated", SortDirection = ListSortDirection.Descending },
                new SortDescriptor { Member = " " },
                null,
                new SortDescriptor { Member = "ProcessId", SortDirection = ListSortDirection.Ascending },
            });

            var restored = GridSortStateSerializer.Deserialize(json, Allowed);

            Assert.Equal(new[] { "DateCreated", "ProcessId" }, restored.Select(s => s.Member));
            Assert.Equal(new[] { ListSortDirection.Descending, ListSortDirection.Ascending }, restored.Select(s => s.SortDirection));
            // An empty sort list serializes to null.
            Assert.Null(GridSortStateSerializer.Serialize(new SortDescriptor[0]));

            // Sort directions parse without regard to case, and an unknown direction becomes
            // Ascending. The Workflow entry is dropped because that member is not allowed.
            var lenient = GridSortStateSerializer.Deserialize(
                "[{\"Member\":\"Account\",\"Direction\":\"descending\"},{\"Member\":\"ProcessId\",\"Direction\":\"sideways\"},{\"Member\":\"Workflow\",\"Direction\":\"Descending\"}]",
                Allowed);
            Assert.Equal(new[] { "Account", "ProcessId" }, lenient.Select(s => s.Member));
            Assert.Equal(new[] { ListSortDirection.Descending, ListSortDirection.Ascending }, lenient.Select(s => s.SortDirection));
            // Malformed JSON gives an empty list.
            Assert.Empty(GridSortStateSerializer.Deserialize("{not json", Allowed));
        }
    }
}
