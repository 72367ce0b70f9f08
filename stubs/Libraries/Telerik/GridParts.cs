// Stand-in for Telerik UI for Blazor (not served here): grid columns, settings, state, contexts and event args, written from their callers.
using System.Collections;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Telerik.Blazor;
using Telerik.DataSource;

namespace Telerik.Blazor.Components
{
    // Column and settings components only declare a grid; the grid reads their parameters (Util.Parts).
    public class GridColumn : ComponentBase
    {
        [Parameter] public string Field { get; set; }
        [Parameter] public string Title { get; set; }
        [Parameter] public string Width { get; set; }
        [Parameter] public bool Editable { get; set; } = true;
        [Parameter] public bool Filterable { get; set; } = true;
        [Parameter] public bool Sortable { get; set; } = true;
        [Parameter] public bool Groupable { get; set; } = true;
        [Parameter] public string DisplayFormat { get; set; }
        [Parameter] public FilterOperator? DefaultFilterOperator { get; set; }
        [Parameter] public RenderFragment<object> Template { get; set; }
        [Parameter] public RenderFragment<object> EditorTemplate { get; set; }
        [Parameter] public RenderFragment<FilterCellTemplateContext> FilterCellTemplate { get; set; }
        [Parameter] public RenderFragment<FilterMenuTemplateContext> FilterMenuTemplate { get; set; }
        [Parameter] public RenderFragment<GridGroupHeaderTemplateContext> GroupHeaderTemplate { get; set; }
    }

    public class GridCommandColumn : ComponentBase
    {
        [Parameter] public string Title { get; set; }
        [Parameter] public string Width { get; set; }
        [Parameter] public RenderFragment<object> ChildContent { get; set; }
    }

    public class GridCheckboxColumn : ComponentBase
    {
        [Parameter] public bool SelectAll { get; set; }
        [Parameter] public string Title { get; set; }
        [Parameter] public string Width { get; set; }
    }

    public class GridPagerSettings : ComponentBase
    {
        [Parameter] public PagerInputType InputType { get; set; }
        [Parameter] public List<int?> PageSizes { get; set; }
        [Parameter] public int ButtonCount { get; set; } = 10;
    }

    /// <summary>A button in a command column: raises its OnClick, then runs its command on the row.</summary>
    public class GridCommandButton : ComponentBase
    {
        [Parameter] public string Command { get; set; }
        [Parameter] public string Class { get; set; }
        [Parameter] public string Title { get; set; }
        [Parameter] public bool ShowInEdit { get; set; }
        [Parameter] public EventCallback<GridCommandEventArgs> OnClick { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }
        [CascadingParameter] internal RowCommands Row { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Row == null || Row.InEdit != ShowInEdit)
            {
                return;
            }
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", Class);
            builder.AddAttribute(3, "title", Title);
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create(this, async () =>
            {
                await OnClick.InvokeAsync(new GridCommandEventArgs { Item = Row.Item });
                await Row.Run(Command);
            }));
            builder.AddContent(5, ChildContent);
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Holds fewer fields than Telerik's GridState, which also keeps the page, the grouping and the
    /// selected items, so a state saved from this stub restores none of those.
    /// </summary>
    public class GridState<TItem>
    {
        public List<IFilterDescriptor> FilterDescriptors { get; set; } = new();
        public List<SortDescriptor> SortDescriptors { get; set; } = new();
        public List<GridColumnState> ColumnStates { get; set; } = new();
        public TItem EditItem { get; set; }
        public TItem OriginalEditItem { get; set; }
        public TItem InsertedItem { get; set; }
    }

    public class GridColumnState
    {
        public GridColumnState(int index, string width, bool visible)
        {
            Index = index;
            Width = width;
            Visible = visible;
        }

        public int Index { get; set; }
        public string Width { get; set; }
        public bool Visible { get; set; }
    }

    public class GridReadEventArgs : EventArgs
    {
        public DataSourceRequest Request { get; set; }
        public IEnumerable Data { get; set; }
        public int Total { get; set; }
    }

    public class GridStateEventArgs<TItem> : EventArgs
    {
        public GridState<TItem> GridState { get; set; }
        public string PropertyName { get; set; }
    }

    /// <summary>
    /// Carries only Item. Telerik's args also have IsCancelled, IsNew, Field and Value, so a
    /// handler here has no flag to set, and GridCommandButton runs its command after every OnClick.
    /// </summary>
    public class GridCommandEventArgs : EventArgs
    {
        public object Item { get; set; }
    }

    public class GridRowClickEventArgs : EventArgs
    {
        public object Item { get; set; }
        public EventArgs EventArgs { get; set; }
    }

    public class FilterMenuTemplateContext
    {
        public CompositeFilterDescriptor FilterDescriptor { get; set; }
    }

    public class FilterCellTemplateContext
    {
        internal Func<Task> Apply { get; init; }
        internal Func<Task> Clear { get; init; }
        public CompositeFilterDescriptor FilterDescriptor { get; init; }
        public Task FilterAsync() => Apply();
        public Task ClearFilterAsync() => Clear();
    }

    public class GridGroupHeaderTemplateContext
    {
        public object Value { get; set; }
    }
}
