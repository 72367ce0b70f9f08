/*
 * Renders the project administration page as a hand-built Blazor render tree. It shows a
 * sub-navigation menu linking the admin pages, a title bar with a reload button, and a TelerikGrid
 * of ProjectViewModel rows. Data, filter values, the reload and update handlers and the grid
 * reference all come from the AdminProjectsModel base class. The grid, its column templates and
 * its command buttons are built by helper methods in this class. An inline SVG sprite is emitted
 * first, and later <use> elements point to its symbols by id. In inline edit mode, only the
 * IsActive column has an editor.
 */
using CECommon;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.TagHelpers.Cache;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using CyteNix.Data.Admin;
using System;
using System.Linq.Expressions;
using System.Security.Claims;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using static CyteNix.Program;

namespace CyteNix.Pages
{
    /// <summary>
    /// Access needs an authenticated user who also passes the "AppAdmin" policy, and the page
    /// answers at /adminprojects.
    /// </summary>
    [Authorize, Authorize(Policy = "AppAdmin"), Microsoft.AspNetCore.Components.Route("/adminprojects")]
    public class AdminProjects : AdminProjectsModel
    {
        /// <summary>
        /// Whitespace markup placed between menu items, keeping the spacing the page would have if
        /// written as formatted markup.
        /// </summary>
        private const string MenuSpacing = "\r\n            ";

        /// <summary>
        /// A hidden SVG sprite holding one &lt;symbol&gt; per icon. The buttons draw icons with
        /// &lt;use xlink:href="#id"&gt;, so each id used by AddCommandButton and the reload button
        /// must match a symbol id here.
        /// </summary>
        private const string IconDefinitions =
            "<svg aria-hidden=\"true\" style=\"position: absolute; width: 0; height: 0; overflow: hidden;\" version=\"1.1\" xmlns=\"http://www.w3.org/2000/svg\" xmlns:xlink=\"http://www.w3.org/1999/xlink\"><defs>"
            + "<symbol id=\"icon-edit\" viewBox=\"0 0 32 32\"><path d=\"M4 23v5h5l14.747-14.747-5-5-14.747 14.747zM27.613 9.387c0.52-0.52 0.52-1.36 0-1.88l-3.12-3.12c-0.52-0.52-1.36-0.52-1.88 0l-2.44 2.44 5 5 2.44-2.44z\"></path></symbol>\r\n            "
            + "<symbol id=\"icon-delete\" viewBox=\"0 0 32 32\"><path d=\"M8 25.333c0 1.467 1.2 2.667 2.667 2.667h10.667c1.467 0 2.667-1.2 2.667-2.667v-16h-16v16zM25.333 5.333h-4.667l-1.333-1.333h-6.667l-1.333 1.333h-4.667v2.667h18.667v-2.667z\"></path></symbol>\r\n            "
            + "<symbol id=\"icon-save\" viewBox=\"0 0 32 32\"><path d=\"M22.667 4h-16c-1.48 0-2.667 1.2-2.667 2.667v18.667c0 1.467 1.187 2.667 2.667 2.667h18.667c1.467 0 2.667-1.2 2.667-2.667v-16l-5.333-5.333zM16 25.333c-2.213 0-4-1.787-4-4s1.787-4 4-4 4 1.787 4 4-1.787 4-4 4zM20 12h-13.333v-5.333h13.333v5.333z\"></path></symbol>\r\n            "
            + "<symbol id=\"icon-cancel\" viewBox=\"0 0 32 32\"><path d=\"M16 2.667c-7.373 0-13.333 5.96-13.333 13.333s5.96 13.333 13.333 13.333 13.333-5.96 13.333-13.333-5.96-13.333-13.333-13.333zM22.667 20.787l-1.88 1.88-4.787-4.787-4.787 4.787-1.88-1.88 4.787-4.787-4.787-4.787 1.88-1.88 4.787 4.787 4.787-4.787 1.88 1.88-4.787 4.787 4.787 4.787z\"></path></symbol>\r\n            "
            + "<symbol id=\"icon-add_circle_outline\" viewBox=\"0 0 32 32\"><path d=\"M17.333 9.333h-2.667v5.333h-5.333v2.667h5.333v5.333h2.667v-5.333h5.333v-2.667h-5.333v-5.333zM16 2.667c-7.36 0-13.333 5.973-13.333 13.333s5.973 13.333 13.333 13.333 13.333-5.973 13.333-13.333-5.973-13.333-13.333-13.333zM16 26.667c-5.88 0-10.667-4.787-10.667-10.667s4.787-10.667 10.667-10.667 10.667 4.787 10.667 10.667-4.787 10.667-10.667 10.667z\"></path></symbol>"
            + "</defs></svg>";

        /// <summary>
        /// All visible strings are looked up in this localizer, which is typed on AdminRoles, so
        /// the Projects keys must exist in that resource set.
        /// </summary>
        [Inject]
        private IStringLocalizer<AdminRoles> L { get; set; }

        /// <summary>
        /// Sequence numbers are hard-coded per position so that Blazor's diff can match frames
        /// between renders. When adding or moving elements, keep each number fixed for its position
        /// rather than renumbering by order.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "content");
            __builder.AddAttribute(2, "style", "padding-top: 66px;");
            // The sprite is written ahead of every element that references its symbols. The
            // Admin.css stylesheet is linked inside the page content.
            __builder.AddMarkupContent(3, IconDefinitions + "\r\n\r\n    <link rel=\"stylesheet\" type=\"text/css\" href=\"css/Admin.css\">\r\n\r\n    ");

            __builder.OpenElement(4, "nav");
            __builder.AddAttribute(5, "class", "submenu");
            __builder.AddAttribute(6, "aria-label", "Sub navigation");
            __builder.OpenElement(7, "ul");
            // Each menu item takes sequence numbers from the given start through start + 4.
            AddMenuItem(__builder, 8, "/adminusers", L["Users"], false);
            // The Groups link appears only for Internal or Windows authentication; for other
            // authentication types it is left out of the menu.
            if (Global.AuthenticationType == AuthenticationTypes.Internal || Global.AuthenticationType == AuthenticationTypes.Windows)
            {
                AddMenuItem(__builder, 12, "/admingroups", L["Groups"], false);
            }
            AddMenuItem(__builder, 16, "/adminroles", L["Roles"], false);
            __builder.AddMarkupContent(20, MenuSpacing);
            AddMenuItem(__builder, 21, "/admindeps", L["Departments"], false);
            __builder.AddMarkupContent(25, MenuSpacing);
            // Projects is the only item passed active = true, because this page is the Projects
            // entry in the menu.
            AddMenuItem(__builder, 26, "/adminprojects", L["Projects"], true);
            __builder.AddMarkupContent(31, MenuSpacing);
            AddMenuItem(__builder, 32, "/adminaccounts", L["Accounts"], false);
            __builder.AddMarkupContent(36, MenuSpacing);
            AddMenuItem(__builder, 37, "/adminworkflows", L["Workflows"], false);
            __builder.AddMarkupContent(41, MenuSpacing);
            AddMenuItem(__builder, 42, "/adminservices", L["Services"], false);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(46, "\r\n\r\n    ");

            __builder.OpenElement(47, "div");
            __builder.AddAttribute(48, "class", "outer");
            __builder.OpenElement(49, "div");
            __builder.AddAttribute(50, "class", "first title");
            __builder.AddContent(51, L["Projects_Title"].Value);
            __builder.CloseElement();
            __builder.AddMarkupContent(52, "       \r\n        ");
            __builder.OpenElement(53, "div");
            __builder.AddAttribute(54, "class", "third");
            __builder.OpenElement(55, "button");
            __builder.AddAttribute(56, "class", "btn btnprimary");
            // The button calls ReloadProjects from the base model. Its icon is the add-circle
            // symbol, even though the action is a reload.
            __builder.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReloadProjects));
            __builder.AddMarkupContent(58, "<svg class=\"icon\"><use xlink:href=\"#icon-add_circle_outline\"></use></svg>\r\n                ");
            __builder.OpenElement(59, "span");
            __builder.AddContent(60, L["Button_Projects_Reload"].Value);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(61, "\r\n\r\n    ");

            // The grid binds directly to the base model's Projects collection. Paging is off, so
            // all rows render inside a fixed-height scrolling area.
            __builder.OpenComponent<TelerikGrid<ProjectViewModel>>(62);
            __builder.AddComponentParameter(63, "Data", Projects);
            __builder.AddComponentParameter(64, "Height", "calc(100vh - 258px)");
            __builder.AddComponentParameter(65, "Pageable", false);
            __builder.AddComponentParameter(66, "Sortable", true);
            __builder.AddComponentParameter(67, "Groupable", false);
            // In inline edit, the Edit command switches the row into editor templates. Save then
            // raises OnUpdate, which is handled by UpdateHandler in the base model.
            __builder.AddComponentParameter(68, "EditMode", GridEditMode.Inline);
            __builder.AddComponentParameter(69, "Class", "bottomBorder usergrid");
            __builder.AddComponentParameter(70, "OnUpdate", EventCallback.Factory.Create<GridCommandEventArgs>(this, UpdateHandler));
            // FilterRow mode shows a filter cell under each header. Columns with a
            // FilterCellTemplate use the custom text box from FilterCell instead of the default
            // cell.
            __builder.AddComponentParameter(71, "FilterMode", GridFilterMode.FilterRow);
            __builder.AddComponentParameter(72, "GridColumns", (RenderFragment)BuildGridColumns);
            // GridRef is assigned when the grid instance is attached. It is set after the first
            // render, not during it, so code that uses it must run after rendering.
            __builder.AddComponentReferenceCapture(197, grid => GridRef = (TelerikGrid<ProjectViewModel>)grid);
            __builder.CloseComponent();

            __builder.CloseElement();
        }

        /// <summary>
        /// Writes one &lt;li&gt;&lt;a&gt; menu entry. The class attribute is optional, but sequence
        /// + 1 stays reserved for it, so the numbers of the anchor frames are the same whether or
        /// not the item is active.
        /// </summary>
        private static void AddMenuItem(RenderTreeBuilder builder, int sequence, string href, string text, bool active)
        {
            builder.OpenElement(sequence, "li");
            if (active)
            {
                builder.AddAttribute(sequence + 1, "class", "active");
            }
            builder.OpenElement(sequence + 2, "a");
            builder.AddAttribute(sequence + 3, "href", href);
            builder.AddContent(sequence + 4, text);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Every data column except IsActive is marked non-editable, so an inline edit can only
        /// change the active flag. Each column starts at a multiple of ten, which leaves room for
        /// its parameters.
        /// </summary>
        private void BuildGridColumns(RenderTreeBuilder builder)
        {
            builder.OpenComponent<GridColumn>(0);
            builder.AddComponentParameter(1, "Field", "Name");
            builder.AddComponentParameter(2, "Title", L["Name"].Value);
            builder.AddComponentParameter(3, "Width", "250px");
            builder.AddComponentParameter(4, "Editable", false);
            builder.AddComponentParameter(5, "Template", EllipsisCell(project => project.Name));
            // Name and Path each bind their filter box to their own base-model field:
            // FilterValString1 for Name and FilterValString2 for Path. The same field is read for
            // the value and passed as the value expression.
            builder.AddComponentParameter(6, "FilterCellTemplate", (RenderFragment<FilterCellTemplateContext>)(context =>
                FilterCell(context, () => FilterValString1, value => FilterValString1 = value, () => FilterValString1)));
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(10);
            builder.AddComponentParameter(11, "Field", "Path");
            builder.AddComponentParameter(12, "Title", L["Path"].Value);
            builder.AddComponentParameter(13, "Editable", false);
            builder.AddComponentParameter(14, "Width", "auto");
            builder.AddComponentParameter(15, "Template", EllipsisCell(project => project.Path));
            builder.AddComponentParameter(16, "FilterCellTemplate", (RenderFragment<FilterCellTemplateContext>)(context =>
                FilterCell(context, () => FilterValString2, value => FilterValString2 = value, () => FilterValString2)));
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(20);
            // This column sets no Filterable or FilterCellTemplate, so it gets the grid's default
            // filter cell. LastModified and State turn filtering off.
            builder.AddComponentParameter(21, "Field", "ExecutingServices");
            builder.AddComponentParameter(22, "Title", L["Executing_Services"].Value);
            builder.AddComponentParameter(23, "Editable", false);
            builder.AddComponentParameter(24, "Width", "auto");
            builder.AddComponentParameter(25, "Template", EllipsisCell(project => project.ExecutingServices));
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(30);
            builder.AddComponentParameter(31, "Field", "LastModified");
            builder.AddComponentParameter(32, "Title", L["LastModified"].Value);
            builder.AddComponentParameter(33, "Editable", false);
            builder.AddComponentParameter(34, "Filterable", false);
            builder.AddComponentParameter(35, "Width", "190px");
            builder.AddComponentParameter(36, "Template", EllipsisCell(project => project.LastModified));
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(40);
            builder.AddComponentParameter(41, "Field", "State");
            builder.AddComponentParameter(42, "Title", L["LoadedState"].Value);
            builder.AddComponentParameter(43, "Editable", false);
            builder.AddComponentParameter(44, "Filterable", false);
            builder.AddComponentParameter(45, "Width", "auto");
            builder.AddComponentParameter(46, "Template", EllipsisCell(project => project.State));
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(50);
            builder.AddComponentParameter(51, "Field", "IsActive");
            builder.AddComponentParameter(52, "Title", L["Active"].Value);
            builder.AddComponentParameter(53, "Width", "114px");
            builder.AddComponentParameter(54, "Filterable", false);
            // The display template shows a read-only checkbox. ActiveEditor replaces it while the
            // row is in edit mode.
            builder.AddComponentParameter(55, "Template", (RenderFragment<object>)ActiveCell);
            builder.AddComponentParameter(56, "EditorTemplate", (RenderFragment<object>)ActiveEditor);
            builder.CloseComponent();

            builder.OpenComponent<GridCommandColumn>(60);
            builder.AddComponentParameter(61, "Width", "114px");
            builder.AddComponentParameter(62, "Title", L["Actions"].Value);
            // Edit is shown only outside edit mode. Cancel and Save pass showInEdit = true, so
            // they appear while a row is being edited.
            builder.AddComponentParameter(63, "ChildContent", (RenderFragment<object>)(context => commands =>
            {
                commands.OpenElement(0, "div");
                commands.AddAttribute(1, "style", "display: inline-flex; flex-wrap:nowrap;");
                AddCommandButton(commands, 2, "Edit", false, L["Button_Project_Modify"], "icon-edit");
                AddCommandButton(commands, 10, "Cancel", true, L["Button_Project_Discard"], "icon-cancel");
                AddCommandButton(commands, 20, "Save", true, L["Button_Project_Save"], "icon-save");
                commands.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds a cell template from a value selector. The selector runs twice, once for the
        /// title tooltip and once for the visible text, so the full value shows on hover. The
        /// grid's row context is cast to ProjectViewModel before the selector is called.
        /// </summary>
        private static RenderFragment<object> EllipsisCell(Func<ProjectViewModel, object> value) => context => builder =>
        {
            ProjectViewModel project = context as ProjectViewModel;
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "grid-cell-ellipsis");
            builder.AddAttribute(2, "title", value(project));
            builder.AddContent(3, value(project));
            builder.CloseElement();
        };

        /// <summary>
        /// Each time a filter cell renders, it stores its context in theFilterContext. With two
        /// filtered columns, the field holds whichever cell rendered last. FilterOnEnter handles
        /// keypresses on the wrapper div around the text box.
        /// </summary>
        private RenderFragment FilterCell(FilterCellTemplateContext context, Func<string> getValue, Action<string> setValue, Expression<Func<string>> valueExpression) => builder =>
        {
            theFilterContext = context;
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "flex-grow: 1;");
            builder.AddAttribute(2, "onkeypress", EventCallback.Factory.Create<KeyboardEventArgs>(this, FilterOnEnter));
            builder.OpenComponent<TelerikTextBox>(3);
            builder.AddComponentParameter(4, "Width", "100%");
            builder.AddComponentParameter(5, "Value", getValue());
            // ValueChanged writes typed text straight into the base-model filter field through
            // setValue.
            builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.AddComponentParameter(7, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.CloseElement();
        };

        /// <summary>
        /// onclick returning false stops the browser from toggling the box, and the 0.5 opacity
        /// marks it as read-only. The checked state only reflects project.IsActive.
        /// </summary>
        private static RenderFragment ActiveCell(object context) => builder =>
        {
            ProjectViewModel project = context as ProjectViewModel;
            builder.OpenElement(0, "input");
            builder.AddAttribute(1, "type", "checkbox");
            builder.AddAttribute(2, "checked", project.IsActive);
            builder.AddAttribute(3, "onclick", "return false;");
            builder.AddAttribute(4, "class", "k-checkbox");
            builder.AddAttribute(5, "style", "align-self: center; opacity:0.5");
            builder.CloseElement();
        };

        /// <summary>
        /// The editor binds the checkbox to the row's ProjectViewModel. CreateBinder parses the
        /// onchange value as a bool and writes it into project.IsActive, and UpdateHandler receives
        /// that change when Save is pressed.
        /// </summary>
        private RenderFragment ActiveEditor(object context) => builder =>
        {
            ProjectViewModel project = context as ProjectViewModel;
            builder.OpenElement(0, "input");
            builder.AddAttribute(1, "type", "checkbox");
            builder.AddAttribute(2, "checked", project.IsActive);
            builder.AddAttribute(3, "class", "k-checkbox");
            builder.AddAttribute(4, "style", "align-self: center");
            builder.AddAttribute(5, "value", BindConverter.FormatValue(project.IsActive, null));
            builder.AddAttribute(6, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => project.IsActive = value, project.IsActive, null));
            // This names "value" as the attribute that the onchange binder updates, so the
            // renderer treats it as owned by the binding.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
        };

        /// <summary>
        /// Adds one GridCommandButton whose icon references a symbol in IconDefinitions by id.
        /// Sequence + 3 is reserved for ShowInEdit even when the flag is false, so later frames
        /// keep fixed numbers.
        /// </summary>
        private static void AddCommandButton(RenderTreeBuilder builder, int sequence, string command, bool showInEdit, string title, string icon)
        {
            builder.OpenComponent<GridCommandButton>(sequence);
            builder.AddComponentParameter(sequence + 1, "Command", command);
            builder.AddComponentParameter(sequence + 2, "Class", "iconbutton");
            if (showInEdit)
            {
                builder.AddComponentParameter(sequence + 3, "ShowInEdit", true);
            }
            builder.AddComponentParameter(sequence + 4, "Title", title);
            builder.AddComponentParameter(sequence + 5, "ChildContent", (RenderFragment)(content =>
                content.AddMarkupContent(0, "<svg class=\"icon\"><use xlink:href=\"#" + icon + "\"></use></svg>")));
            builder.CloseComponent();
        }
    }
}
