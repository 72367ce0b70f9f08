// Stand-in for Telerik UI for Blazor (not served here): tile layout item and state, written from their callers.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Telerik.Blazor.Components
{
    /// <summary>A tile; when the layout is resizable, its buttons widen / heighten it (cycling back to 1) and raise OnResize.</summary>
    public class TileLayoutItem : ComponentBase, IDisposable
    {
        [Parameter] public int RowSpan { get; set; } = 1;
        [Parameter] public int ColSpan { get; set; } = 1;
        [Parameter] public RenderFragment HeaderTemplate { get; set; }
        [Parameter] public RenderFragment Content { get; set; }
        [CascadingParameter] private TelerikTileLayout Layout { get; set; }

        internal (int Col, int Row) Span { get; private set; }

        protected override void OnInitialized() => Layout?.Items.Add(this);

        protected override void OnParametersSet() => Span = (Math.Max(1, ColSpan), Math.Max(1, RowSpan));

        public void Dispose() => Layout?.Items.Remove(this);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "k-tilelayout-item k-card");
            builder.AddAttribute(2, "style", $"grid-column:span {Span.Col};grid-row:span {Span.Row};display:flex;flex-direction:column;overflow:hidden");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "k-tilelayout-item-header k-card-header");
            builder.AddContent(5, HeaderTemplate);
            if (Layout?.Resizable == true)
            {
                // Tiles are resized here with two header buttons rather than by dragging their
                // edges as in Telerik. The width steps up to the layout's Columns and then wraps
                // to 1; with Columns 3, a span of 3 becomes 3 % 3 + 1 = 1. The height wraps after
                // 3 in the same way.
                builder.AddContent(6, Button("\u2194", () => Span = (Span.Col % Math.Max(1, Layout.Columns) + 1, Span.Row)));
                builder.AddContent(7, Button("\u2195", () => Span = (Span.Col, Span.Row % 3 + 1)));
            }
            builder.CloseElement();
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "k-tilelayout-item-body k-card-body");
            builder.AddAttribute(10, "style", "flex:1;overflow:hidden");
            builder.AddContent(11, Content);
            builder.CloseElement();
            builder.CloseElement();
        }

        private RenderFragment Button(string text, Action resize) => builder =>
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create(this, () =>
            {
                resize();
                return Layout.OnResize.InvokeAsync();
            }));
            builder.AddContent(3, text);
            builder.CloseElement();
        };
    }

    public class TileLayoutState
    {
        public List<TileLayoutItemState> ItemStates { get; set; } = new();
    }

    public class TileLayoutItemState
    {
        public int ColSpan { get; set; }
        public int RowSpan { get; set; }
    }
}
