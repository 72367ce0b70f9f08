/*
 * Renders the department administration page as a hand-built Blazor render tree: a sub-navigation
 * bar linking the admin pages, a title row with an add button, and a Telerik grid listing
 * departments with their projects and accounts. Row data, the project and account choices, the
 * command handlers and the filter state all come from the AdminDepartmentsModel base class, and
 * this class wires them into components. Editing happens inline: the projects and accounts cells
 * become multi-selects with checkbox items, and the command column swaps Edit/Delete for
 * Save/Cancel. Filter text boxes bind to two base fields and pass Enter key presses to
 * FilterOnEnter.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using CyteNix.Data.Admin;
using Telerik.Blazor;
using Telerik.Blazor.Components;

namespace CyteNix.Pages
{
    /// <summary>
    /// Both attributes apply, so a user must be authenticated and must also satisfy the "AppAdmin"
    /// policy before the "/admindeps" route renders.
    /// </summary>
    [Authorize]
    [Authorize(Policy = "AppAdmin")]
    [Route("/admindeps")]
    public class AdminDepartments : AdminDepartmentsModel
    {
        /// <summary>
        /// Inline SVG sprite sheet, hidden by its zero-size absolute style, that defines the
        /// symbols referenced by id through Icon and the add button; it must stay in the rendered
        /// page, or every icon's use reference resolves to nothing. The trailing link tag loads the
        /// admin stylesheet along with it.
        /// </summary>
        private const string IconSprites =
            "<svg aria-hidden=\"true\" style=\"position: absolute; width: 0; height: 0; overflow: hidden;\" version=\"1.1\" xmlns=\"http://www.w3.org/2000/svg\" xmlns:xlink=\"http://www.w3.org/1999/xlink\"><defs>" +
            "<symbol id=\"icon-edit\" viewBox=\"0 0 32 32\"><path d=\"M4 23v5h5l14.747-14.747-5-5-14.747 14.747zM27.613 9.387c0.52-0.52 0.52-1.36 0-1.88l-3.12-3.12c-0.52-0.52-1.36-0.52-1.88 0l-2.44 2.44 5 5 2.44-2.44z\"></path></symbol>" +
            "<symbol id=\"icon-delete\" viewBox=\"0 0 32 32\"><path d=\"M8 25.333c0 1.467 1.2 2.667 2.667 2.667h10.667c1.467 0 2.667-1.2 2.667-2.667v-16h-16v16zM25.333 5.333h-4.667l-1.333-1.333h-6.667l-1.333 1.333h-4.667v2.667h18.667v-2.667z\"></path></symbol>" +
            "<symbol id=\"icon-save\" viewBox=\"0 0 32 32\"><path d=\"M22.667 4h-16c-1.48 0-2.667 1.2-2.667 2.667v18.667c0 1.467 1.187 2.667 2.667 2.667h18.667c1.467 0 2.667-1.2 2.667-2.667v-16l-5.333-5.333zM16 25.333c-2.213 0-4-1.787-4-4s1.787-4 4-4 4 1.787 4 4-1.787 4-4 4zM20 12h-13.333v-5.333h13.333v5.333z\"></path></symbol>" +
            "<symbol id=\"icon-cancel\" viewBox=\"0 0 32 32\"><path d=\"M16 2.667c-7.373 0-13.333 5.96-13.333 13.333s5.96 13.333 13.333 13.333 13.333-5.96 13.333-13.333-5.96-13.333-13.333-13.333zM22.667 20.787l-1.88 1.88-4.787-4.787-4.787 4.787-1.88-1.88 4.787-4.787-4.787-4.787 1.88-1.88 4.787 4.787 4.787-4.787 1.88 1.88-4.787 4.787 4.787 4.787z\"></path></symbol>" +
            "<symbol id=\"icon-add_circle_outline\" viewBox=\"0 0 32 32\"><path d=\"M17.333 9.333h-2.667v5.333h-5.333v2.667h5.333v5.333h2.667v-5.333h5.333v-2.667h-5.333v-5.333zM16 2.667c-7.36 0-13.333 5.973-13.333 13.333s5.973 13.333 13.333 13.333 13.333-5.973 13.333-13.333-5.973-13.333-13.333-13.333zM16 26.667c-5.88 0-10.667-4.787-10.667-10.667s4.787-10.667 10.667-10.667 10.667 4.787 10.667 10.667-4.787 10.667-10.667 10.667z\"></path></symbol>" +
            "</defs></svg>" +
            "<link rel=\"stylesheet\" type=\"text/css\" href=\"css/Admin.css\">";

        /// <summary>
        /// Every visible label is looked up in this localizer's resources; .Value is read so plain
        /// strings, not LocalizedString objects, go into the tree.
        /// </summary>
        [Inject]
        private IStringLocalizer<AdminRoles> L { get; set; }

        public AdminDepartments()
        {
        }

        /// <summary>
        /// Sequence numbers are fixed literals per call site so Blazor's diff can match elements
        /// between renders; gaps between them are harmless, but reusing a number for a different
        /// element within one builder would confuse the diff.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "content");
            builder.AddAttribute(2, "style", "padding-top: 66px;");
            // Emitted first so the sprite symbols exist in the page before any icon references
            // them.
            builder.AddMarkupContent(3, IconSprites);

            builder.OpenElement(4, "nav");
            builder.AddAttribute(5, "class", "submenu");
            builder.AddAttribute(6, "aria-label", "Sub navigation");
            builder.OpenElement(7, "ul");

            builder.OpenElement(8, "li");
            builder.OpenElement(9, "a");
            builder.AddAttribute(10, "href", "/adminusers");
            builder.AddContent(11, L["Users"].Value);
            builder.CloseElement();
            builder.CloseElement();

            // The Groups link is shown only for Windows or External authentication; its items use
            // their own sequence numbers (12–15), so the diff sees the item as added or removed
            // rather than as a change to its neighbours.
            if (CECommon.Global.AuthenticationType == CECommon.AuthenticationTypes.Windows ||
                CECommon.Global.AuthenticationType == CECommon.AuthenticationTypes.External)
            {
                builder.OpenElement(12, "li");
                builder.OpenElement(13, "a");
                builder.AddAttribute(14, "href", "/admingroups");
                builder.AddContent(15, L["Groups"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(16, "li");
            builder.OpenElement(17, "a");
            builder.AddAttribute(18, "href", "/adminroles");
            builder.AddContent(19, L["Roles"].Value);
            builder.CloseElement();
            builder.CloseElement();

            // This item is the only one marked "active", highlighting the current page in the
            // sub-navigation.
            builder.OpenElement(21, "li");
            builder.AddAttribute(22, "class", "active");
            builder.OpenElement(23, "a");
            builder.AddAttribute(24, "href", "/admindeps");
            builder.AddContent(25, L["Departments"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(27, "li");
            builder.OpenElement(28, "a");
            builder.AddAttribute(29, "href", "/adminprojects");
            builder.AddContent(30, L["Projects"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(32, "li");
            builder.OpenElement(33, "a");
            builder.AddAttribute(34, "href", "/adminaccounts");
            builder.AddContent(35, L["Accounts"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(37, "li");
            builder.OpenElement(38, "a");
            builder.AddAttribute(39, "href", "/adminworkflows");
            builder.AddContent(40, L["Workflows"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(42, "li");
            builder.OpenElement(43, "a");
            builder.AddAttribute(44, "href", "/adminservices");
            builder.AddContent(45, L["Services"].Value);
            builder.CloseElement();
            builder.CloseElement();

            // Closes the ul, then the nav; the outer content div stays open until the grid is
            // added.
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "outer");
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "first title");
            builder.AddContent(51, L["Departments_Title"].Value);
            builder.CloseElement();
            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "third");
            builder.OpenElement(55, "button");
            builder.AddAttribute(56, "class", "btn btnprimary");
            // Clicking the add button calls AddNewRole from the base class.
            builder.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddNewRole));
            builder.AddMarkupContent(58, "<svg class=\"icon\"><use xlink:href=\"#icon-add_circle_outline\"></use></svg>");
            builder.OpenElement(59, "span");
            builder.AddContent(60, L["Button_Department_Add"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The grid shows Roles as its rows; its height fills the viewport minus 258px, paging
            // is off, sorting is on, and a filter row is shown under the headers.
            builder.OpenComponent<TelerikGrid<RoleViewModel>>(62);
            builder.AddComponentParameter(63, "Data", Roles);
            builder.AddComponentParameter(64, "Height", "calc(100vh - 258px)");
            builder.AddComponentParameter(65, "Pageable", false);
            builder.AddComponentParameter(66, "Sortable", true);
            builder.AddComponentParameter(67, "Groupable", false);
            builder.AddComponentParameter(68, "EditMode", GridEditMode.Inline);
            builder.AddComponentParameter(69, "Class", "bottomBorder usergrid");
            // UpdateHandler is awaited as a Task, while CreateHandler is wrapped as a synchronous
            // Action; the grid sends Save on an existing row to OnUpdate and Save on a newly
            // inserted row to OnCreate.
            builder.AddComponentParameter(70, "OnUpdate", EventCallback.Factory.Create<GridCommandEventArgs>(this, new Func<GridCommandEventArgs, Task>(UpdateHandler)));
            builder.AddComponentParameter(71, "OnCreate", EventCallback.Factory.Create<GridCommandEventArgs>(this, new Action<GridCommandEventArgs>(CreateHandler)));
            builder.AddComponentParameter(72, "FilterMode", GridFilterMode.FilterRow);
            builder.AddComponentParameter(73, "GridColumns", (RenderFragment)RenderColumns);
            // Stores the grid instance in GridRef each time it is rendered, so base-class code can
            // reach it after the first render.
            builder.AddComponentReferenceCapture(198, grid => GridRef = (TelerikGrid<RoleViewModel>)grid);
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Defines four columns: Name, which has no editor template and so uses the grid's default
        /// inline editor; Projects and Accounts, which have custom display, editor and filter
        /// templates; and the command column.
        /// </summary>
        private void RenderColumns(RenderTreeBuilder columns)
        {
            columns.OpenComponent<GridColumn>(0);
            columns.AddComponentParameter(1, "Field", "Name");
            columns.AddComponentParameter(2, "Title", L["Name"].Value);
            columns.AddComponentParameter(3, "Width", "auto");
            columns.AddComponentParameter(4, "Template", TextCell(dept => dept.Name));
            columns.CloseComponent();

            columns.OpenComponent<GridColumn>(10);
            columns.AddComponentParameter(11, "Field", "ProjectsString");
            columns.AddComponentParameter(12, "Title", L["Projects"].Value);
            columns.AddComponentParameter(13, "Width", "auto");
            columns.AddComponentParameter(14, "Template", TextCell(dept => dept.ProjectsString));
            // ProjectsEditor and AccountsEditor are each called once per render and return a
            // fragment that the grid runs for the row being edited.
            columns.AddComponentParameter(15, "EditorTemplate", ProjectsEditor());
            // The getter and the expression both point at FilterValString1, so the text box shows
            // and validates against the same field that setValue writes.
            columns.AddComponentParameter(16, "FilterCellTemplate",
                FilterCell(() => FilterValString1, value => FilterValString1 = value, () => FilterValString1));
            columns.CloseComponent();

            columns.OpenComponent<GridColumn>(20);
            columns.AddComponentParameter(21, "Field", "AccountsString");
            columns.AddComponentParameter(22, "Title", L["Accounts"].Value);
            columns.AddComponentParameter(23, "Width", "auto");
            columns.AddComponentParameter(24, "Template", TextCell(dept => dept.AccountsString));
            columns.AddComponentParameter(25, "EditorTemplate", AccountsEditor());
            columns.AddComponentParameter(26, "FilterCellTemplate",
                FilterCell(() => FilterValString2, value => FilterValString2 = value, () => FilterValString2));
            columns.CloseComponent();

            columns.OpenComponent<GridCommandColumn>(30);
            columns.AddComponentParameter(31, "Width", "114px");
            columns.AddComponentParameter(32, "Title", L["Actions"].Value);
            // The row context is ignored; every row gets the same buttons, and the grid decides
            // which ones are visible from the row's edit state.
            columns.AddComponentParameter(33, "ChildContent", (RenderFragment<object>)(context => RenderCommandButtons));
            columns.CloseComponent();
        }

        /// <summary>
        /// Runs text twice, once for the tooltip title and once for the visible text, so the full
        /// value stays readable on hover when the CSS class cuts it off with an ellipsis. It relies
        /// on the grid passing a RoleViewModel as the row context.
        /// </summary>
        private static RenderFragment<object> TextCell(Func<RoleViewModel, string> text) => context => cell =>
        {
            RoleViewModel dept = context as RoleViewModel;
            cell.OpenElement(0, "div");
            cell.AddAttribute(1, "class", "grid-cell-ellipsis");
            cell.AddAttribute(2, "title", text(dept));
            cell.AddContent(3, text(dept));
            cell.CloseElement();
        };

        /// <summary>
        /// Binds a multi-select over AllProjects straight to role.Projects: ValueChanged replaces
        /// the list, and ValueExpression ties the editor to that property for validation. AutoClose
        /// is off so several items can be picked without reopening the list.
        /// </summary>
        private RenderFragment<object> ProjectsEditor() => context => editor =>
        {
            RoleViewModel role = context as RoleViewModel;
            editor.OpenComponent<TelerikMultiSelect<string, string>>(0);
            editor.AddComponentParameter(1, "Data", AllProjects);
            editor.AddComponentParameter(2, "AutoClose", false);
            editor.AddComponentParameter(3, "Width", "100%");
            editor.AddComponentParameter(4, "Placeholder", L["PlaceHolder_Select_Projects"].Value);
            editor.AddComponentParameter(5, "Value", role.Projects);
            editor.AddComponentParameter(6, "ValueChanged",
                EventCallback.Factory.Create<List<string>>(this, value => role.Projects = value));
            editor.AddComponentParameter(7, "ValueExpression", (Expression<Func<List<string>>>)(() => role.Projects));
            // The checkbox item gets a getter rather than the current list, so each render reads
            // role.Projects after ValueChanged has replaced it.
            editor.AddComponentParameter(8, "ItemTemplate", CheckboxItem(() => role.Projects));
            editor.CloseComponent();
        };

        /// <summary>
        /// Same structure as ProjectsEditor, but over AllAccounts and role.Accounts.
        /// </summary>
        private RenderFragment<object> AccountsEditor() => context => editor =>
        {
            RoleViewModel role = context as RoleViewModel;
            editor.OpenComponent<TelerikMultiSelect<string, string>>(0);
            editor.AddComponentParameter(1, "Data", AllAccounts);
            editor.AddComponentParameter(2, "AutoClose", false);
            editor.AddComponentParameter(3, "Width", "100%");
            editor.AddComponentParameter(4, "Placeholder", L["PlaceHolder_Select_Accounts"].Value);
            editor.AddComponentParameter(5, "Value", role.Accounts);
            editor.AddComponentParameter(6, "ValueChanged",
                EventCallback.Factory.Create<List<string>>(this, value => role.Accounts = value));
            editor.AddComponentParameter(7, "ValueExpression", (Expression<Func<List<string>>>)(() => role.Accounts));
            editor.AddComponentParameter(8, "ItemTemplate", CheckboxItem(() => role.Accounts));
            editor.CloseComponent();
        };

        /// <summary>
        /// Draws a checkbox and label for each dropdown item, with the checked state from
        /// GetChecked on the currently selected list. The id is "cb" plus the item with spaces
        /// removed, so "North Region" becomes "cbNorthRegion", and the label's for attribute uses
        /// the same value to link the two.
        /// </summary>
        private RenderFragment<string> CheckboxItem(Func<List<string>> selected) => item => option =>
        {
            option.OpenElement(0, "input");
            option.AddAttribute(1, "type", "checkbox");
            option.AddAttribute(2, "id", "cb" + item.Replace(" ", ""));
            option.AddAttribute(3, "class", "k-checkbox");
            option.AddAttribute(4, "checked", GetChecked(selected(), item));
            option.CloseElement();
            option.OpenElement(5, "label");
            option.AddAttribute(6, "class", "k-checkbox-label");
            option.AddAttribute(7, "for", "cb" + item.Replace(" ", ""));
            option.AddContent(8, item);
            option.CloseElement();
        };

        /// <summary>
        /// Builds a filter cell whose text box reads through getValue, writes through setValue and
        /// is bound to valueExpression; the Projects and Accounts columns each pass lambdas over
        /// their own filter field.
        /// </summary>
        private RenderFragment<FilterCellTemplateContext> FilterCell(Func<string> getValue, Action<string> setValue,
            Expression<Func<string>> valueExpression) => context => filter =>
        {
            // Assigned every time a filter cell renders, so after a full render it holds the
            // context of the last filter cell drawn, which is the Accounts column's.
            theFilterContext = context;
            filter.OpenElement(0, "div");
            filter.AddAttribute(1, "style", "flex-grow: 1;");
            // The keypress handler sits on the wrapping div, so key presses bubbling up from the
            // text box reach FilterOnEnter.
            filter.AddAttribute(2, "onkeypress",
                EventCallback.Factory.Create<KeyboardEventArgs>(this, args => FilterOnEnter(args)));
            filter.OpenComponent<TelerikTextBox>(3);
            filter.AddComponentParameter(4, "Width", "100%");
            filter.AddComponentParameter(5, "Value", getValue());
            filter.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            filter.AddComponentParameter(7, "ValueExpression", valueExpression);
            filter.CloseComponent();
            filter.CloseElement();
        };

        /// <summary>
        /// Edit and Delete show while a row is in view mode; Cancel and Save set ShowInEdit so they
        /// show only while the row is being edited inline.
        /// </summary>
        private void RenderCommandButtons(RenderTreeBuilder buttons)
        {
            buttons.OpenElement(0, "div");
            buttons.AddAttribute(1, "style", "display: inline-flex; flex-wrap:nowrap;");

            buttons.OpenComponent<GridCommandButton>(2);
            // Edit and Cancel set no OnClick; the grid's own command handling puts the row into
            // edit mode or takes it out.
            buttons.AddComponentParameter(3, "Command", "Edit");
            buttons.AddComponentParameter(4, "Class", "iconbutton");
            buttons.AddComponentParameter(5, "Title", L["Button_Department_Modify"].Value);
            buttons.AddComponentParameter(6, "ChildContent", Icon("#icon-edit"));
            buttons.CloseComponent();

            buttons.OpenComponent<GridCommandButton>(10);
            buttons.AddComponentParameter(11, "Command", "Cancel");
            buttons.AddComponentParameter(12, "Class", "iconbutton");
            buttons.AddComponentParameter(13, "ShowInEdit", true);
            buttons.AddComponentParameter(14, "Title", L["Button_Department_Discard"].Value);
            buttons.AddComponentParameter(15, "ChildContent", Icon("#icon-cancel"));
            buttons.CloseComponent();

            buttons.OpenComponent<GridCommandButton>(20);
            buttons.AddComponentParameter(21, "Command", "Delete");
            buttons.AddComponentParameter(22, "Class", "iconbutton");
            // Delete is the only button with its own click handler; DeleteHandler gets the grid's
            // command arguments for the clicked row.
            buttons.AddComponentParameter(23, "OnClick",
                EventCallback.Factory.Create<GridCommandEventArgs>(this, new Action<GridCommandEventArgs>(DeleteHandler)));
            buttons.AddComponentParameter(24, "Title", L["Button_Department_Delete"].Value);
            buttons.AddComponentParameter(25, "ChildContent", Icon("#icon-delete"));
            buttons.CloseComponent();

            buttons.OpenComponent<GridCommandButton>(30);
            // Save has no OnClick here; the grid turns it into the OnUpdate or OnCreate callback
            // set on the grid.
            buttons.AddComponentParameter(31, "Command", "Save");
            buttons.AddComponentParameter(32, "Class", "iconbutton");
            buttons.AddComponentParameter(33, "ShowInEdit", true);
            buttons.AddComponentParameter(34, "Title", L["Button_Department_Save"].Value);
            buttons.AddComponentParameter(35, "ChildContent", Icon("#icon-save"));
            buttons.CloseComponent();

            buttons.CloseElement();
        }

        /// <summary>
        /// Renders a small svg whose use element points at a symbol id from IconSprites, for
        /// example "#icon-save"; the argument is inserted into the markup as given, including its
        /// leading "#".
        /// </summary>
        private static RenderFragment Icon(string symbol) => icon =>
            icon.AddMarkupContent(0, "<svg class=\"icon\"><use xlink:href=\"" + symbol + "\"></use></svg>");
    }
}
