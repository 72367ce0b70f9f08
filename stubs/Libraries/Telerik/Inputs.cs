// Stand-in for Telerik UI for Blazor (not served here): text, number, date and check inputs and the toggle button, written from their callers.
using System.Globalization;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Telerik.Blazor.Components
{
    /// <summary>An input element bound through Value / ValueChanged.</summary>
    public abstract class TelerikInputBase<TValue> : ComponentBase
    {
        [Parameter] public TValue Value { get; set; }
        [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
        [Parameter] public Expression<Func<TValue>> ValueExpression { get; set; }
        [Parameter] public string Width { get; set; }
        [Parameter] public string Class { get; set; }
        [Parameter] public string Id { get; set; }
        [Parameter] public bool Enabled { get; set; } = true;

        /// <summary>Renders the element; typed text reaches ValueChanged on each key (oninput) or when done (onchange).</summary>
        protected void Render(RenderTreeBuilder builder, string element, string type, object value, string valueEvent, params (string, object)[] more)
        {
            builder.OpenElement(0, element);
            builder.AddAttribute(1, "type", type);
            builder.AddAttribute(2, "id", Id);
            builder.AddAttribute(3, "class", ("k-input " + Class).Trim());
            builder.AddAttribute(4, "style", Width == null ? null : "width:" + Width);
            builder.AddAttribute(5, "disabled", !Enabled);
            builder.AddAttribute(6, type == "checkbox" ? "checked" : "value", value);
            builder.AddAttribute(7, valueEvent, EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetAsync(e.Value)));
            foreach (var (name, attribute) in more)
            {
                builder.AddAttribute(8, name, attribute);
            }
            builder.CloseElement();
        }

        protected async Task SetAsync(object raw)
        {
            if (BindConverter.TryConvertTo<TValue>(raw, CultureInfo.InvariantCulture, out var value))
            {
                Value = value;
                await ValueChanged.InvokeAsync(value);
            }
        }
    }

    public class TelerikTextBox : TelerikInputBase<string>
    {
        [Parameter] public string Placeholder { get; set; }
        [Parameter] public string Title { get; set; }
        [Parameter] public bool Password { get; set; }
        [Parameter] public EventCallback<object> OnChange { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder) =>
            Render(builder, "input", Password ? "password" : "text", Value, "oninput", ("placeholder", Placeholder), ("title", Title),
                ("onchange", EventCallback.Factory.Create(this, () => OnChange.InvokeAsync(Value))));
    }

    public class TelerikTextArea : TelerikInputBase<string>
    {
        [Parameter] public int? Rows { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder) =>
            Render(builder, "textarea", null, Value, "oninput", ("rows", Rows));
    }

    public class TelerikNumericTextBox<TValue> : TelerikInputBase<TValue>
    {
        /// <summary>
        /// Unlike Telerik's NumericTextBox, whose ValueChanged fires on each keystroke, this input
        /// raises ValueChanged only on the browser's change event, when the typed number is
        /// committed. Text that does not convert to TValue is dropped and leaves Value as it was.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder) =>
            Render(builder, "input", "number", Convert.ToString(Value, CultureInfo.InvariantCulture), "onchange", ("step", "any"));
    }

    public class TelerikDatePicker<TValue> : TelerikInputBase<TValue>
    {
        [Parameter] public string Format { get; set; }

        /// <summary>
        /// Format only becomes the input's tooltip here. The browser's date input shows the date in
        /// its own locale format, while Telerik's DatePicker displays the value in Format.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder) =>
            Render(builder, "input", "date", (Value as DateTime?)?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), "onchange", ("title", Format));
    }

    public class TelerikDateTimePicker<TValue> : TelerikInputBase<TValue>
    {
        [Parameter] public string Format { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // A format without a date part (e.g. "HH:mm:ss") picks a time only.
            var timeOnly = Format != null && Format.IndexOfAny(new[] { 'd', 'M', 'y' }) < 0;
            // The browser's native time or datetime-local control shows the value in its own
            // format, with seconds allowed by step 1. Telerik's DateTimePicker always shows both
            // date and time and displays them in Format.
            Render(builder, "input", timeOnly ? "time" : "datetime-local",
                (Value as DateTime?)?.ToString(timeOnly ? "HH:mm:ss" : "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture), "onchange", ("step", "1"));
        }
    }

    public class TelerikCheckBox<TValue> : TelerikInputBase<TValue>
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder) =>
            Render(builder, "input", "checkbox", Value is true, "onchange");
    }

    public class TelerikToggleButton : ComponentBase
    {
        [Parameter] public bool Selected { get; set; }
        [Parameter] public EventCallback<bool> SelectedChanged { get; set; }
        [Parameter] public bool Enabled { get; set; } = true;
        [Parameter] public RenderFragment ChildContent { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", Selected ? "k-button k-toggle-button k-selected" : "k-button k-toggle-button");
            builder.AddAttribute(3, "style", Selected ? "box-shadow:inset 0 0 0 2px currentColor;font-weight:bold" : null);
            builder.AddAttribute(4, "aria-pressed", Selected ? "true" : "false");
            builder.AddAttribute(5, "disabled", !Enabled);
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create(this, () =>
            {
                Selected = !Selected;
                return SelectedChanged.InvokeAsync(Selected);
            }));
            builder.AddContent(7, ChildContent);
            builder.CloseElement();
        }
    }
}
