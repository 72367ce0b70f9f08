// Stand-in for Telerik.DataSource (not served here): filter and sort descriptors, written from their callers in src/.
using System.Collections.ObjectModel;

namespace Telerik.DataSource
{
    /// <summary>
    /// Telerik's own enum also has operators such as IsContainedIn and IsNullOrEmpty that this stub
    /// leaves out.
    /// </summary>
    public enum FilterOperator
    {
        IsLessThan,
        IsLessThanOrEqualTo,
        IsEqualTo,
        IsNotEqualTo,
        IsGreaterThanOrEqualTo,
        IsGreaterThan,
        StartsWith,
        EndsWith,
        Contains,
        DoesNotContain,
        IsNull,
        IsNotNull,
        IsEmpty,
        IsNotEmpty,
    }

    public enum FilterCompositionLogicalOperator
    {
        And,
        Or,
    }

    public enum ListSortDirection
    {
        Ascending,
        Descending,
    }

    public interface IFilterDescriptor
    {
    }

    public class FilterDescriptor : IFilterDescriptor
    {
        public FilterDescriptor()
        {
        }

        public FilterDescriptor(string member, FilterOperator filterOperator, object filterValue)
        {
            Member = member;
            Operator = filterOperator;
            Value = filterValue;
        }

        public string Member { get; set; }
        public Type MemberType { get; set; }
        public FilterOperator Operator { get; set; }
        public object Value { get; set; }
    }

    public class FilterDescriptorCollection : Collection<IFilterDescriptor>
    {
        public void AddRange(IEnumerable<IFilterDescriptor> items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }
    }

    public class CompositeFilterDescriptor : IFilterDescriptor
    {
        public FilterCompositionLogicalOperator LogicalOperator { get; set; }
        public FilterDescriptorCollection FilterDescriptors { get; set; } = new FilterDescriptorCollection();
    }

    public class SortDescriptor
    {
        public string Member { get; set; }
        public ListSortDirection SortDirection { get; set; }
    }

    /// <summary>What a grid asks its OnRead handler for: a 1-based page and the active filters and sorts.</summary>
    public class DataSourceRequest
    {
        public int Page { get; set; }
        public int PageSize { get; set; }
        public IList<IFilterDescriptor> Filters { get; set; } = new List<IFilterDescriptor>();
        public IList<SortDescriptor> Sorts { get; set; } = new List<SortDescriptor>();
    }
}

namespace Telerik.DataSource.Extensions
{
    /// <summary>Namespace imported by the callers; nothing from it is used.</summary>
    internal static class NamespaceMarker
    {
    }
}
