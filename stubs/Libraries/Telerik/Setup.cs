// Stand-in for Telerik UI for Blazor (not served here): setup, base and root components, enums and namespaces, written from their callers.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.RenderTree;
using System.Reflection;
#pragma warning disable BL0006 // Util.Parts reads the frames of a fragment

namespace Microsoft.Extensions.DependencyInjection
{
    public static class TelerikServiceCollectionExtensions
    {
        /// <summary>The stand-in components need no services of their own.</summary>
        public static IServiceCollection AddTelerikBlazor(this IServiceCollection services) => services;
    }
}

namespace Telerik.Blazor.Services
{
    public interface ITelerikStringLocalizer
    {
        string this[string name] { get; }
    }
}

namespace Telerik.Blazor
{
    public enum GridFilterMode { None, FilterRow, FilterMenu }
    public enum GridSelectionMode { None, Single, Multiple }
    public enum GridEditMode { None, Inline, Incell }
    public enum PagerInputType { Buttons, Input }
    public enum StringFilterOperator { StartsWith, Contains }
    public enum ChartSeriesType { Column, Line, Donut }
    public enum ChartSeriesStyle { Normal, Smooth }
    public enum ChartLegendPosition { Bottom }
    public enum ChartSeriesLabelsPosition { OutsideEnd }
    public enum ChartCategoryAxisBaseUnit { Weeks }
}

namespace Telerik.Blazor.Components.Common
{
    public abstract class BaseComponent : ComponentBase
    {
    }
}

namespace Telerik.Blazor.Components
{
    public enum TreeViewSelectionMode { None, Single, Multiple }

    /// <summary>The root a layout wraps its pages in.</summary>
    public class TelerikRootComponent : ComponentBase
    {
        [Parameter] public RenderFragment ChildContent { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "telerik-blazor");
            builder.AddContent(2, ChildContent);
            builder.CloseElement();
        }
    }

    internal static class Util
    {
        public static object Prop(object item, string name) =>
            item == null || name == null ? null : item.GetType().GetProperty(name)?.GetValue(item);

        public static T Clone<T>(T item) =>
            (T)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(item, null);

        /// <summary>Text typed by a person as a value of the given type; text that does not convert stays text.</summary>
        public static object Convert(string text, Type type)
        {
            try
            {
                return string.IsNullOrEmpty(text) ? null : System.ComponentModel.TypeDescriptor.GetConverter(type ?? typeof(string)).ConvertFromInvariantString(text);
            }
            catch (Exception)
            {
                return text;
            }
        }

        /// <summary>
        /// The components a fragment declares (columns, pager settings, bindings, chart parts), in
        /// order and with their parameters set, read from the fragment's frames without rendering
        /// them; a part's own ChildContent is read the same way.
        /// </summary>
        public static List<object> Parts(RenderFragment fragment)
        {
            var parts = new List<object>();
            if (fragment == null)
            {
                return parts;
            }
            var builder = new RenderTreeBuilder();
            fragment(builder);
            var frames = builder.GetFrames();
            for (int i = 0; i < frames.Count; i++)
            {
                if (frames.Array[i].FrameType != RenderTreeFrameType.Component)
                {
                    continue;
                }
                var part = Activator.CreateInstance(frames.Array[i].ComponentType);
                for (int j = i + 1; j < frames.Count && frames.Array[j].FrameType == RenderTreeFrameType.Attribute; j++)
                {
                    part.GetType().GetProperty(frames.Array[j].AttributeName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
                        .SetValue(part, frames.Array[j].AttributeValue);
                }
                parts.Add(part);
                if (Prop(part, "ChildContent") is RenderFragment children)
                {
                    parts.AddRange(Parts(children));
                }
            }
            return parts;
        }
    }

    /// <summary>A row's item and edit state, cascaded to the command buttons in it.</summary>
    internal record RowCommands(object Item, bool InEdit, Func<string, Task> Run);
}

namespace Telerik.Blazor.Components.Grid
{
    internal static class NamespaceMarker
    {
    }
}

namespace Telerik.Blazor.Components.Grid.Models
{
    internal static class NamespaceMarker
    {
    }
}

namespace Telerik.Blazor.Components.Chart
{
    internal static class NamespaceMarker
    {
    }
}

namespace Telerik.Blazor.Components.MaskedInput
{
    internal static class NamespaceMarker
    {
    }
}

namespace Telerik.SvgIcons
{
    /// <summary>Icon set imported with a using static; no icon is used.</summary>
    public static class CommonFilling
    {
    }
}
