/*
 * Renders the user administration page: a sub-navigation bar, a show-inactive toggle, an optional
 * import button, an in-cell editable grid of users and an import dialog. The page class supplies
 * only the markup and the injected localizer. Data and handlers such as Users, Roles, Departments,
 * UpdateHandler, FilterOnEnter, GetChecked and the four filter strings live on AdminUsersModel,
 * which this page inherits and also hands to the import dialog. The grid and the multiselects are
 * opened through static TypeInference helpers, so their generic item types follow from the data
 * passed in. Which links and buttons appear depends on Global.AuthenticationType, which is read
 * again on every render.
 */
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using Telerik.DataSource;
using Telerik.DataSource.Extensions;
using CECommon;
using CyteNix.Data.Admin;

#pragma warning disable CS8618, CS0219

namespace CyteNix.Pages
{
    /// <summary>
    /// Both attributes apply together, so the caller must be authenticated and must also satisfy
    /// the AppAdmin policy. The route binds the page to /adminusers, which is the same address the
    /// active sub-menu link points at.
    /// </summary>
    [Authorize]
    [Authorize(Policy = "AppAdmin")]
    [Route("/adminusers")]
    public class AdminUsers : AdminUsersModel
    {
        /// <summary>
        /// Builds the whole page on every render. The integer passed first to each builder call is
        /// a sequence number that Blazor uses to match this render's output to the previous one, so
        /// each call site keeps a fixed number. Conditional blocks reserve their numbers even when
        /// skipped: without the Groups link the numbers run 12 then 17. Every OpenElement or
        /// OpenComponent must be paired, in order, with its Close call, or the tree is malformed.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // Outer content wrapper. The 66 pixel top padding is part of the inline style, so the
            // page offsets its content itself rather than through the stylesheet linked below.
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "content");
            __builder.AddAttribute(2, "style", "padding-top: 66px;");
            // Declares a hidden SVG symbol sprite with the ids icon-edit, icon-delete, icon-save,
            // icon-cancel and icon-add_circle_outline, which later use elements reference by id.
            // It also links the admin stylesheet. Because all of this is fixed markup, it is
            // emitted as one block with a single sequence number.
            __builder.AddMarkupContent(3, "<svg aria-hidden=\"true\" style=\"position: absolute; width: 0; height: 0; overflow: hidden;\" version=\"1.1\" xmlns=\"http://www.w3.org/2000/svg\" xmlns:xlink=\"http://www.w3.org/1999/xlink\"><defs><symbol id=\"icon-edit\" viewBox=\"0 0 32 32\"><path d=\"M4 23v5h5l14.747-14.747-5-5-14.747 14.747zM27.613 9.387c0.52-0.52 0.52-1.36 0-1.88l-3.12-3.12c-0.52-0.52-1.360-0.52-1.88 0l-2.44 2.44 5 5 2.44-2.44z\"></path></symbol>\r\n            <symbol id=\"icon-delete\" viewBox=\"0 0 32 32\"><path d=\"M8 25.333c0 1.467 1.2 2.667 2.667 2.667h10.667c1.467 0 2.667-1.2 2.667-2.667v-16h-16v16zM25.333 5.333h-4.667l-1.333-1.333h-6.667l-1.333 1.333h-4.667v2.667h18.667v-2.667z\"></path></symbol>\r\n            <symbol id=\"icon-save\" viewBox=\"0 0 32 32\"><path d=\"M22.667 4h-16c-1.48 0-2.667 1.2-2.667 2.667v18.667c0 1.467 1.187 2.667 2.667 2.667h18.667c1.467 0 2.667-1.2 2.667-2.667v-16l-5.333-5.333zM16 25.333c-2.213 0-4-1.787-4-4s1.787-4 4-4 4 1.787 4 4-1.787 4-4 4zM20 12h-13.333v-5.333h13.333v5.333z\"></path></symbol>\r\n            <symbol id=\"icon-cancel\" viewBox=\"0 0 32 32\"><path d=\"M16 2.667c-7.373 0-13.333 5.96-13.333 13.333s5.96 13.333 13.333 13.333 13.333-5.96 13.333-13.333-5.96-13.333-13.333-13.333zM22.667 20.787l-1.88 1.88-4.787-4.787-4.787 4.787-1.88-1.88 4.787-4.787-4.787-4.787 1.88-1.88 4.787 4.787 4.787-4.787 1.88 1.88-4.787 4.787 4.787 4.787z\"></path></symbol>\r\n            <symbol id=\"icon-add_circle_outline\" viewBox=\"0 0 32 32\"><path d=\"M17.333 9.333h-2.667v5.333h-5.333v2.667h5.333v5.333h2.667v-5.333h5.333v-2.667h-5.333v-5.333zM16 2.667c-7.36 0-13.333 5.973-13.333 13.333s5.973 13.333 13.333 13.333 13.333-5.973 13.333-13.333-5.973-13.333-13.333-13.333zM16 26.667c-5.88 0-10.667-4.787-10.667-10.667s4.787-10.667 10.667-10.667 10.667 4.787 10.667 10.667-4.787 10.667-10.667 10.667z\"></path></symbol></defs></svg>\r\n\r\n    <link rel=\"stylesheet\" type=\"text/css\" href=\"css/Admin.css\">\r\n\r\n    ");
            __builder.OpenElement(4, "nav");
            __builder.AddAttribute(5, "class", "submenu");
            __builder.AddAttribute(6, "aria-label", "Sub navigation");
            // The Users entry is always rendered and carries the active class because this is the
            // users page. The other entries are plain links to the sibling admin pages.
            __builder.OpenElement(7, "ul");
            __builder.OpenElement(8, "li");
            __builder.AddAttribute(9, "class", "active");
            __builder.OpenElement(10, "a");
            __builder.AddAttribute(11, "href", "/adminusers");
            // Labels come from the localizer by key. When a key has no resource, the standard
            // localizer returns the key itself, so this link would then read Users.
            __builder.AddContent(12, L["Users"]);
            __builder.CloseElement();
            __builder.CloseElement();
            // The Groups link appears only for the Internal or SQLServer authentication types. Any
            // other value of Global.AuthenticationType omits the whole list item, while its
            // reserved sequence numbers 13 to 16 stay unused.
            if (Global.AuthenticationType == AuthenticationTypes.Internal || Global.AuthenticationType == AuthenticationTypes.SQLServer)
            {
                __builder.OpenElement(13, "li");
                __builder.OpenElement(14, "a");
                __builder.AddAttribute(15, "href", "/admingroups");
                __builder.AddContent(16, L["Groups"]);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.OpenElement(17, "li");
            __builder.OpenElement(18, "a");
            __builder.AddAttribute(19, "href", "/adminroles");
            __builder.AddContent(20, L["Roles"]);
            __builder.CloseElement();
            __builder.CloseElement();
            // Whitespace between list items is kept as markup so the rendered spacing matches the
            // layout of the page markup.
            __builder.AddMarkupContent(21, "\r\n            ");
            __builder.OpenElement(22, "li");
            __builder.OpenElement(23, "a");
            __builder.AddAttribute(24, "href", "/admindeps");
            __builder.AddContent(25, L["Departments"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(26, "\r\n            ");
            __builder.OpenElement(27, "li");
            __builder.OpenElement(28, "a");
            __builder.AddAttribute(29, "href", "/adminprojects");
            __builder.AddContent(30, L["Projects"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(31, "\r\n            ");
            __builder.OpenElement(32, "li");
            __builder.OpenElement(33, "a");
            __builder.AddAttribute(34, "href", "/adminaccounts");
            __builder.AddContent(35, L["Accounts"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(36, "\r\n            ");
            __builder.OpenElement(37, "li");
            __builder.OpenElement(38, "a");
            __builder.AddAttribute(39, "href", "/adminworkflows");
            __builder.AddContent(40, L["Workflows"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(41, "\r\n            ");
            __builder.OpenElement(42, "li");
            __builder.OpenElement(43, "a");
            __builder.AddAttribute(44, "href", "/adminservices");
            __builder.AddContent(45, L["Services"]);
            __builder.CloseElement();
            __builder.CloseElement();
            // These two closes end the ul and then the nav that were opened at the top of the
            // menu.
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(46, "\r\n\r\n    ");
            // The header row has three parts: the title, the inactive-users toggle, and the import
            // button area.
            __builder.OpenElement(47, "div");
            __builder.AddAttribute(48, "class", "outer");
            __builder.OpenElement(49, "div");
            __builder.AddAttribute(50, "class", "first title");
            __builder.AddContent(51, L["Users_Title"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(52, "\r\n        ");
            __builder.OpenElement(53, "div");
            __builder.AddAttribute(54, "class", "second");
            __builder.OpenElement(55, "label");
            // The checkbox is two-way bound to ShowInactiveUsers. The checked attribute shows the
            // current value, and the change event runs a binder that converts the event value to
            // bool and assigns it, which causes the component to re-render.
            __builder.OpenElement(56, "input");
            __builder.AddAttribute(57, "type", "checkbox");
            __builder.AddAttribute(58, "name", "blockedusers");
            __builder.AddAttribute(59, "class", "k-checkbox");
            __builder.AddAttribute(60, "checked", ShowInactiveUsers);
            __builder.AddAttribute(61, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => ShowInactiveUsers = __value, ShowInactiveUsers));
            // Tells the renderer that the onchange handler updates the checked attribute. This
            // keeps the browser's checkbox state and the renderer's copy of checked in step after
            // the user clicks.
            __builder.SetUpdatesAttributeName("checked");
            __builder.CloseElement();
            __builder.AddMarkupContent(62, "\r\n                ");
            // The localized caption sits inside the same label as the input, so clicking the text
            // also toggles the checkbox.
            __builder.AddContent(63, L["Button_Users_ShowInactive"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(64, "\r\n        ");
            __builder.OpenElement(65, "div");
            __builder.AddAttribute(66, "class", "third");
            // The import button is rendered only under Internal authentication. The third div is
            // still emitted, empty, in the other cases.
            if (Global.AuthenticationType == AuthenticationTypes.Internal)
            {
                __builder.OpenElement(67, "button");
                __builder.AddAttribute(68, "class", "btn btnprimary");
                // Clicking calls ShowImportUsersDialog on the model with the mouse event. The
                // dialog is the ImportUsersDialog component added after the grid.
                __builder.AddAttribute(69, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ShowImportUsersDialog));
                __builder.AddMarkupContent(70, "<svg class=\"icon\"><use xlink:href=\"#icon-add_circle_outline\"></use></svg>\r\n                ");
                __builder.OpenElement(71, "span");
                __builder.AddContent(72, L["Button_Users_Import"]);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(73, "\r\n\r\n    ");
            // Opens the users grid through the TypeInference helper, which infers the row type
            // from Users and pairs each value with its own sequence number. The values in order
            // set Height to the viewport height minus 258 pixels, paging off, sorting on, grouping
            // off, in-cell editing, the CSS classes, OnUpdate to UpdateHandler, a filter row, the
            // column fragment, and a callback that stores the grid instance.
            __Blazor.CyteNix.Pages.AdminUsers.TypeInference.CreateTelerikGrid_0(__builder, 74, 75, Users, 76, "calc(100vh - 258px)", 77, false, 78, true, 79, false, 80, GridEditMode.Incell, 81, "bottomBorder usergrid", 82, Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Telerik.Blazor.Components.GridCommandEventArgs>(this, UpdateHandler), 83, GridFilterMode.FilterRow, 84, (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenComponent<Telerik.Blazor.Components.GridColumn>(85);
                // Field names a property of the row type. The grid reads that property for sorting
                // and filtering even where a Template controls what is displayed.
                __builder2.AddComponentParameter(86, "Field", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("UserName"));
                __builder2.AddComponentParameter(87, "Title", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L["UserName"]));
                __builder2.AddComponentParameter(88, "Width", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("300px"));
                // UserName is shown and filterable, but Editable is false, so in-cell editing
                // never opens an editor for this column.
                __builder2.AddComponentParameter(89, "Editable", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                __builder2.AddAttribute(90, "Template", (Microsoft.AspNetCore.Components.RenderFragment<System.Object>)((context) => (__builder3) => {
                    // The grid passes each row as object. The as-cast yields null for anything
                    // that is not a UserDataViewModel, and the member reads below would then
                    // throw.
                    var item = context as UserDataViewModel;
                    __builder3.OpenElement(91, "div");
                    __builder3.AddAttribute(92, "class", "grid-cell-ellipsis");
                    // The full text is also placed in the title attribute, so a value cut off by
                    // the grid-cell-ellipsis class can still be read as a tooltip.
                    __builder3.AddAttribute(93, "title", item.UserName);
                    __builder3.AddContent(94, item.UserName);
                    __builder3.CloseElement();
                }
                ));
                __builder2.AddAttribute(95, "FilterCellTemplate", (Microsoft.AspNetCore.Components.RenderFragment<Telerik.Blazor.Components.FilterCellTemplateContext>)((context) => (__builder3) => {
                    // Every filterable column's filter template stores its context in the shared
                    // theFilterContext field while it renders. The field therefore holds the
                    // context of whichever filter cell rendered most recently.
                    theFilterContext = context;
                    __builder3.OpenElement(96, "div");
                    __builder3.AddAttribute(97, "style", "flex-grow: 1;");
                    // Key presses inside the text box bubble up to this div. Its handler forwards
                    // the keyboard event args to FilterOnEnter on the model.
                    __builder3.AddAttribute(98, "onkeypress", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(this, args => FilterOnEnter(args)));
                    // The filter text box is two-way bound to FilterValString1. Value shows it,
                    // ValueChanged assigns each new string back through an inferred callback, and
                    // ValueExpression identifies the bound member for validation.
                    __builder3.OpenComponent<Telerik.Blazor.Components.TelerikTextBox>(99);
                    __builder3.AddComponentParameter(100, "Width", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("100%"));
                    __builder3.AddComponentParameter(101, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(FilterValString1));
                    __builder3.AddComponentParameter(102, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<string>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => FilterValString1 = __value, FilterValString1))));
                    __builder3.AddComponentParameter(103, "ValueExpression", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<string>>>(() => FilterValString1));
                    __builder3.CloseComponent();
                    __builder3.CloseElement();
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(104, "        \r\n\r\n            ");
                __builder2.OpenComponent<Telerik.Blazor.Components.GridColumn>(105);
                // The roles column displays the joined UserRolesString but edits the separate
                // UserRoles list through the custom editor below.
                __builder2.AddComponentParameter(106, "Field", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("UserRolesString"));
                __builder2.AddComponentParameter(107, "Title", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L["UserRoles"]));
                // An auto width lets this column share the space left over after the fixed-width
                // columns, such as the 300 pixels of UserName.
                __builder2.AddComponentParameter(108, "Width", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("auto"));
                __builder2.AddAttribute(109, "Template", (Microsoft.AspNetCore.Components.RenderFragment<System.Object>)((context) => (__builder3) => {
                    var item = context as UserDataViewModel;
                    __builder3.OpenElement(110, "div");
                    __builder3.AddAttribute(111, "class", "grid-cell-ellipsis");
                    // The title repeats the joined role text so that long role lists stay readable
                    // when the ellipsis class truncates them.
                    __builder3.AddAttribute(112, "title", item.UserRolesString);
                    __builder3.AddContent(113, item.UserRolesString);
                    __builder3.CloseElement();
                }
                ));
                __builder2.AddAttribute(114, "EditorTemplate", (Microsoft.AspNetCore.Components.RenderFragment<System.Object>)((context) => (__builder3) => {
                    // Edits the row's UserRoles list with a multiselect over Roles. AutoClose
                    // false keeps the popup open, so several roles can be toggled in one pass.
                    // ValueChanged replaces user.UserRoles with the new list, and ValueExpression
                    // points at that same property.
                    var user = context as UserDataViewModel;
                    // The item template is typed as a fragment over string, so the helper infers
                    // the multiselect item type as string. The value type is also string, taken
                    // from the List of String bound to UserRoles.
                    __Blazor.CyteNix.Pages.AdminUsers.TypeInference.CreateTelerikMultiSelect_1(__builder3, 115, 116, Roles, 117, false, 118, "100%", 119, (string)(L["PlaceHolder_Select_Roles"]), 120, user.UserRoles, 121, Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Collections.Generic.List<System.String>>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => user.UserRoles = __value, user.UserRoles)), 122, () => user.UserRoles, 123, (Microsoft.AspNetCore.Components.RenderFragment<string>)((msContext) => (__builder4) => {
                    // Each option renders a checkbox and a label that share one id: cb followed by
                    // the option text with spaces removed. For example, Lab Manager gives
                    // cbLabManager. The checked state comes from GetChecked over the current
                    // selection and the option text.
                    __builder4.OpenElement(124, "input");
                    __builder4.AddAttribute(125, "type", "checkbox");
                    __builder4.AddAttribute(126, "id", "cb" + msContext.Replace(" ", ""));
                    __builder4.AddAttribute(127, "class", "k-checkbox");
                    __builder4.AddAttribute(128, "checked", GetChecked(user.UserRoles, msContext));
                    __builder4.CloseElement();
                    __builder4.AddMarkupContent(129, "\r\n                                            ");
                    __builder4.OpenElement(130, "label");
                    __builder4.AddAttribute(131, "class", "k-checkbox-label");
                    __builder4.AddAttribute(132, "for", "cb" + msContext.Replace(" ", ""));
                    __builder4.AddContent(133, msContext);
                    __builder4.CloseElement();}
                    ));
                }
                ));
                // Same filter cell layout as the user name column, but bound to FilterValString2.
                // It also overwrites theFilterContext when rendered.
                __builder2.AddAttribute(134, "FilterCellTemplate", (Microsoft.AspNetCore.Components.RenderFragment<Telerik.Blazor.Components.FilterCellTemplateContext>)((context) => (__builder3) => {
                    theFilterContext = context;
                    __builder3.OpenElement(135, "div");
                    __builder3.AddAttribute(136, "style", "flex-grow: 1;");
                    __builder3.AddAttribute(137, "onkeypress", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(this, args => FilterOnEnter(args)));
                    __builder3.OpenComponent<Telerik.Blazor.Components.TelerikTextBox>(138);
                    __builder3.AddComponentParameter(139, "Width", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("100%"));
                    __builder3.AddComponentParameter(140, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(FilterValString2));
                    __builder3.AddComponentParameter(141, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<string>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => FilterValString2 = __value, FilterValString2))));
                    __builder3.AddComponentParameter(142, "ValueExpression", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<string>>>(() => FilterValString2));
                    __builder3.CloseComponent();
                    __builder3.CloseElement();
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(143, "\r\n\r\n            ");
                __builder2.OpenComponent<Telerik.Blazor.Components.GridColumn>(144);
                // The departments column shows DepartmentRolesString and edits the DepartmentRoles
                // list, following the same pattern as the roles column.
                __builder2.AddComponentParameter(145, "Field", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("DepartmentRolesString"));
                __builder2.AddComponentParameter(146, "Title", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L["Departments"]));
                __builder2.AddComponentParameter(147, "Width", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("auto"));
                __builder2.AddAttribute(148, "Template", (Microsoft.AspNetCore.Components.RenderFragment<System.Object>)((context) => (__builder3) => {
                    var item = context as UserDataViewModel;
                    __builder3.OpenElement(149, "div");
                    __builder3.AddAttribute(150, "class", "grid-cell-ellipsis");
                    __builder3.AddAttribute(151, "title", item.DepartmentRolesString);
                    __builder3.AddContent(152, item.DepartmentRolesString);
                    __builder3.CloseElement();
                }
                ));
                __builder2.AddAttribute(153, "EditorTemplate", (Microsoft.AspNetCore.Components.RenderFragment<System.Object>)((context) => (__builder3) => {
                    var user = context as UserDataViewModel;
                    // Departments editor, like the roles one, but with Enabled set from
                    // Departments.Any(). With an empty list the multiselect is disabled and the
                    // placeholder switches to the No_Available_Departments text. Otherwise it is
                    // enabled and shows the select-departments prompt.
                    __Blazor.CyteNix.Pages.AdminUsers.TypeInference.CreateTelerikMultiSelect_2(__builder3, 154, 155, Departments, 156, false, 157, "100%", 158, Departments.Any(), 159, (string)(Departments.Any() ? L["PlaceHolder_Select_Departments"] : L["No_Available_Departments"]), 160, user.DepartmentRoles, 161, Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Collections.Generic.List<System.String>>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => user.DepartmentRoles = __value, user.DepartmentRoles)), 162, () => user.DepartmentRoles, 163, (Microsoft.AspNetCore.Components.RenderFragment<string>)((msContext) => (__builder4) => {
                    __builder4.OpenElement(164, "input");
                    __builder4.AddAttribute(165, "type", "checkbox");
                    __builder4.AddAttribute(166, "id", "cb" + msContext.Replace(" ", ""));
                    __builder4.AddAttribute(167, "class", "k-checkbox");
                    // Here checked reads from user.DepartmentRoles, the same list that the
                    // enclosing multiselect edits.
                    __builder4.AddAttribute(168, "checked", GetChecked(user.DepartmentRoles, msContext));
                    __builder4.CloseElement();
                    __builder4.AddMarkupContent(169, "\r\n                                ");
                    __builder4.OpenElement(170, "label");
                    __builder4.AddAttribute(171, "class", "k-checkbox-label");
                    __builder4.AddAttribute(172, "for", "cb" + msContext.Replace(" ", ""));
                    __builder4.AddContent(173, msContext);
                    __builder4.CloseElement();}
                    ));
                }
                ));
                // Filter cell for the departments column, bound to FilterValString3.
                __builder2.AddAttribute(174, "FilterCellTemplate", (Microsoft.AspNetCore.Components.RenderFragment<Telerik.Blazor.Components.FilterCellTemplateContext>)((context) => (__builder3) => {
                    theFilterContext = context;
                    __builder3.OpenElement(175, "div");
                    __builder3.AddAttribute(176, "style", "flex-grow: 1;");
                    __builder3.AddAttribute(177, "onkeypress", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(this, args => FilterOnEnter(args)));
                    __builder3.OpenComponent<Telerik.Blazor.Components.TelerikTextBox>(178);
                    __builder3.AddComponentParameter(179, "Width", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("100%"));
                    __builder3.AddComponentParameter(180, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(FilterValString3));
                    __builder3.AddComponentParameter(181, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<string>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => FilterValString3 = __value, FilterValString3))));
                    __builder3.AddComponentParameter(182, "ValueExpression", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<string>>>(() => FilterValString3));
                    __builder3.CloseComponent();
                    __builder3.CloseElement();
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(183, "\r\n\r\n            ");
                __builder2.OpenComponent<Telerik.Blazor.Components.GridColumn>(184);
                // The IsLocked column has no filter cell because Filterable is false. Unlike the
                // UserName and TenantId columns, it does not set Editable to false, so in-cell
                // editing uses the EditorTemplate below.
                __builder2.AddComponentParameter(185, "Field", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("IsLocked"));
                __builder2.AddComponentParameter(186, "Title", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L["Locked"]));
                __builder2.AddComponentParameter(187, "Width", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("70px"));
                __builder2.AddComponentParameter(188, "Filterable", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                __builder2.AddAttribute(189, "Template", (Microsoft.AspNetCore.Components.RenderFragment<System.Object>)((context) => (__builder3) => {
                    var item = context as UserDataViewModel;
                    // Display-only checkbox. The inline onclick returns false, which makes the
                    // browser cancel the click's toggle, and the reduced opacity marks the box as
                    // not interactive.
                    __builder3.OpenElement(190, "input");
                    __builder3.AddAttribute(191, "type", "checkbox");
                    __builder3.AddAttribute(192, "checked", item.IsLocked);
                    __builder3.AddAttribute(193, "onclick", "return false;");
                    __builder3.AddAttribute(194, "class", "k-checkbox");
                    __builder3.AddAttribute(195, "style", "align-self: center; opacity:0.5");
                    __builder3.CloseElement();
                }
                ));
                __builder2.AddAttribute(196, "EditorTemplate", (Microsoft.AspNetCore.Components.RenderFragment<System.Object>)((context) => (__builder3) => {
                    var item = context as UserDataViewModel;
                    // Editable checkbox. The checked attribute shows the current IsLocked value,
                    // and the onchange binder converts the event value to bool and stores it in
                    // item.IsLocked.
                    __builder3.OpenElement(197, "input");
                    __builder3.AddAttribute(198, "type", "checkbox");
                    __builder3.AddAttribute(199, "checked", item.IsLocked);
                    __builder3.AddAttribute(200, "class", "k-checkbox");
                    __builder3.AddAttribute(201, "style", "align-self: center");
                    // The value attribute carries IsLocked formatted by BindConverter.
                    // SetUpdatesAttributeName then marks value as the attribute that the change
                    // handler updates.
                    __builder3.AddAttribute(202, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(item.IsLocked));
                    __builder3.AddAttribute(203, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => item.IsLocked = __value, item.IsLocked));
                    __builder3.SetUpdatesAttributeName("value");
                    __builder3.CloseElement();
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(204, "\r\n\r\n            ");
                __builder2.OpenComponent<Telerik.Blazor.Components.GridColumn>(205);
                // TenantId is displayed with ellipsis and tooltip, cannot be edited, and is
                // filterable through FilterValString4.
                __builder2.AddComponentParameter(206, "Field", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("TenantId"));
                __builder2.AddComponentParameter(207, "Title", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L["Tenant"]));
                __builder2.AddComponentParameter(208, "Width", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("200px"));
                __builder2.AddComponentParameter(209, "Editable", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                __builder2.AddAttribute(210, "Template", (Microsoft.AspNetCore.Components.RenderFragment<System.Object>)((context) => (__builder3) => {
                    var item = context as UserDataViewModel;
                    __builder3.OpenElement(211, "div");
                    __builder3.AddAttribute(212, "class", "grid-cell-ellipsis");
                    __builder3.AddAttribute(213, "title", item.TenantId);
                    __builder3.AddContent(214, item.TenantId);
                    __builder3.CloseElement();
                }
                ));
                __builder2.AddAttribute(215, "FilterCellTemplate", (Microsoft.AspNetCore.Components.RenderFragment<Telerik.Blazor.Components.FilterCellTemplateContext>)((context) => (__builder3) => {
                    theFilterContext = context;
                    __builder3.OpenElement(216, "div");
                    __builder3.AddAttribute(217, "style", "flex-grow: 1;");
                    __builder3.AddAttribute(218, "onkeypress", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(this, args => FilterOnEnter(args)));
                    __builder3.OpenComponent<Telerik.Blazor.Components.TelerikTextBox>(219);
                    __builder3.AddComponentParameter(220, "Width", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("100%"));
                    __builder3.AddComponentParameter(221, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(FilterValString4));
                    __builder3.AddComponentParameter(222, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<string>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => FilterValString4 = __value, FilterValString4))));
                    __builder3.AddComponentParameter(223, "ValueExpression", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<string>>>(() => FilterValString4));
                    __builder3.CloseComponent();
                    __builder3.CloseElement();
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(224, "\r\n\r\n            ");
                // Action buttons for each row. Edit has no ShowInEdit, so it shows on rows that
                // are not being edited. Cancel and Save set ShowInEdit and appear only while the
                // row is in edit mode. Save raises the grid's OnUpdate, which is wired to
                // UpdateHandler.
                __builder2.OpenComponent<Telerik.Blazor.Components.GridCommandColumn>(225);
                __builder2.AddComponentParameter(226, "Width", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("84px"));
                __builder2.AddComponentParameter(227, "Title", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L["Actions"]));
                __builder2.AddAttribute(228, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment<System.Object>)((context) => (__builder3) => {
                    __builder3.OpenElement(229, "div");
                    __builder3.AddAttribute(230, "style", "display: inline-flex; flex-wrap:nowrap;");
                    __builder3.OpenComponent<Telerik.Blazor.Components.GridCommandButton>(231);
                    __builder3.AddComponentParameter(232, "Command", "Edit");
                    __builder3.AddComponentParameter(233, "Class", "iconbutton");
                    __builder3.AddComponentParameter(234, "Title", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L["Button_User_Modify"]));
                    __builder3.AddAttribute(235, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        // The buttons show only an icon taken from the sprite declared at the top
                        // of the page. The localized Title supplies their tooltip text.
                        __builder4.AddMarkupContent(236, "<svg class=\"icon\"><use xlink:href=\"#icon-edit\"></use></svg>");
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(237, "\r\n                    ");
                    __builder3.OpenComponent<Telerik.Blazor.Components.GridCommandButton>(238);
                    __builder3.AddComponentParameter(239, "Command", "Cancel");
                    __builder3.AddComponentParameter(240, "Class", "iconbutton");
                    __builder3.AddComponentParameter(241, "ShowInEdit", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                    __builder3.AddComponentParameter(242, "Title", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L["Button_User_Discard"]));
                    __builder3.AddAttribute(243, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.AddMarkupContent(244, "<svg class=\"icon\"><use xlink:href=\"#icon-cancel\"></use></svg>");
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(245, "\r\n                    ");
                    __builder3.OpenComponent<Telerik.Blazor.Components.GridCommandButton>(246);
                    __builder3.AddComponentParameter(247, "Command", "Save");
                    __builder3.AddComponentParameter(248, "Class", "iconbutton");
                    __builder3.AddComponentParameter(249, "ShowInEdit", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                    __builder3.AddComponentParameter(250, "Title", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L["Button_User_Save"]));
                    __builder3.AddAttribute(251, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.AddMarkupContent(252, "<svg class=\"icon\"><use xlink:href=\"#icon-save\"></use></svg>");
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.CloseElement();
                }
                ));
                __builder2.CloseComponent();
            }
            ), 253, (System.Action<Telerik.Blazor.Components.TelerikGrid<UserDataViewModel>>)((__value) => {
                // Receives the grid instance once it has rendered. GridRef stays unset until the
                // first render completes, so code that uses it must not run before then.
                GridRef = __value;
            }
            ));
            // The import dialog receives this page as its ViewModel, so it works on the same
            // AdminUsersModel state that the grid and the import button use. TypeCheck confirms at
            // compile time that the argument fits that type.
            __builder.OpenComponent<CyteNix.Pages.Admin.ImportUsersDialog>(254);
            __builder.AddComponentParameter(255, "ViewModel", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<AdminUsersModel>(this));
            __builder.CloseComponent();
            __builder.CloseElement();
        }

        /// <summary>
        /// The localizer is supplied by dependency injection before the first render, and null!
        /// only silences the nullable warning until then. Its resources are looked up for the
        /// AdminRoles type.
        /// </summary>
        [Inject]
        private IStringLocalizer<AdminRoles> L { get; set; } = null!;
    }
}
namespace __Blazor.CyteNix.Pages.AdminUsers
{
    /// <summary>
    /// Static helpers that open generic Telerik components so their type arguments are inferred
    /// from the values passed in, instead of being written out. Each helper takes the builder and
    /// the component's sequence number, followed by one sequence number before each parameter
    /// value.
    /// </summary>
    internal static class TypeInference
    {
        /// <summary>
        /// Opens a TelerikGrid whose row type comes from the data argument; each value is paired
        /// with its own sequence number, and the reference callback receives the typed grid.
        /// </summary>
        public static void CreateTelerikGrid_0<TItem>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Collections.Generic.IEnumerable<TItem> __arg0, int __seq1, string __arg1, int __seq2, bool __arg2, int __seq3, bool __arg3, int __seq4, bool __arg4, int __seq5, global::Telerik.Blazor.GridEditMode __arg5, int __seq6, string __arg6, int __seq7, global::Microsoft.AspNetCore.Components.EventCallback<global::Telerik.Blazor.Components.GridCommandEventArgs> __arg7, int __seq8, global::Telerik.Blazor.GridFilterMode __arg8, int __seq9, global::Microsoft.AspNetCore.Components.RenderFragment __arg9, int __seq10, global::System.Action<global::Telerik.Blazor.Components.TelerikGrid<TItem>> __arg10)
        {
            // Parameters are added in a fixed order, each with the sequence number supplied beside
            // it. This lets successive renders of the grid be compared parameter by parameter.
            __builder.OpenComponent<global::Telerik.Blazor.Components.TelerikGrid<TItem>>(seq);
            __builder.AddComponentParameter(__seq0, "Data", __arg0);
            __builder.AddComponentParameter(__seq1, "Height", __arg1);
            __builder.AddComponentParameter(__seq2, "Pageable", __arg2);
            __builder.AddComponentParameter(__seq3, "Sortable", __arg3);
            __builder.AddComponentParameter(__seq4, "Groupable", __arg4);
            __builder.AddComponentParameter(__seq5, "EditMode", __arg5);
            __builder.AddComponentParameter(__seq6, "Class", __arg6);
            __builder.AddComponentParameter(__seq7, "OnUpdate", __arg7);
            __builder.AddComponentParameter(__seq8, "FilterMode", __arg8);
            __builder.AddComponentParameter(__seq9, "GridColumns", __arg9);
            // The capture receives the component as object. The cast to TelerikGrid of TItem holds
            // because that is exactly the type opened above, and the typed instance is then handed
            // to the caller's callback.
            __builder.AddComponentReferenceCapture(__seq10, (__value) => {
                __arg10((global::Telerik.Blazor.Components.TelerikGrid<TItem>)__value);
            });
            __builder.CloseComponent();
        }

        /// <summary>
        /// Opens the roles TelerikMultiSelect, item and value types taken from the data and value
        /// arguments.
        /// </summary>
        public static void CreateTelerikMultiSelect_1<TItem, TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Collections.Generic.IEnumerable<TItem> __arg0, int __seq1, bool __arg1, int __seq2, string __arg2, int __seq3, string __arg3, int __seq4, global::System.Collections.Generic.List<TValue> __arg4, int __seq5, global::Microsoft.AspNetCore.Components.EventCallback<global::System.Collections.Generic.List<TValue>> __arg5, int __seq6, global::System.Linq.Expressions.Expression<global::System.Func<global::System.Collections.Generic.List<TValue>>> __arg6, int __seq7, global::Microsoft.AspNetCore.Components.RenderFragment<TItem> __arg7)
        {
            // Same shape for the multiselect. TItem follows from the data and the typed item
            // template, and TValue from the bound list and its change callback. For the roles
            // editor both are string.
            __builder.OpenComponent<global::Telerik.Blazor.Components.TelerikMultiSelect<TItem, TValue>>(seq);
            __builder.AddComponentParameter(__seq0, "Data", __arg0);
            __builder.AddComponentParameter(__seq1, "AutoClose", __arg1);
            __builder.AddComponentParameter(__seq2, "Width", __arg2);
            __builder.AddComponentParameter(__seq3, "Placeholder", __arg3);
            __builder.AddComponentParameter(__seq4, "Value", __arg4);
            __builder.AddComponentParameter(__seq5, "ValueChanged", __arg5);
            __builder.AddComponentParameter(__seq6, "ValueExpression", __arg6);
            __builder.AddComponentParameter(__seq7, "ItemTemplate", __arg7);
            __builder.CloseComponent();
        }

        /// <summary>
        /// Opens the departments TelerikMultiSelect: as the roles one, with Enabled.
        /// </summary>
        public static void CreateTelerikMultiSelect_2<TItem, TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Collections.Generic.IEnumerable<TItem> __arg0, int __seq1, bool __arg1, int __seq2, string __arg2, int __seq3, bool __arg3, int __seq4, string __arg4, int __seq5, global::System.Collections.Generic.List<TValue> __arg5, int __seq6, global::Microsoft.AspNetCore.Components.EventCallback<global::System.Collections.Generic.List<TValue>> __arg6, int __seq7, global::System.Linq.Expressions.Expression<global::System.Func<global::System.Collections.Generic.List<TValue>>> __arg7, int __seq8, global::Microsoft.AspNetCore.Components.RenderFragment<TItem> __arg8)
        {
            // Differs from the roles helper only by the Enabled parameter inserted after Width.
            // This shifts every later sequence number and argument position by one.
            __builder.OpenComponent<global::Telerik.Blazor.Components.TelerikMultiSelect<TItem, TValue>>(seq);
            __builder.AddComponentParameter(__seq0, "Data", __arg0);
            __builder.AddComponentParameter(__seq1, "AutoClose", __arg1);
            __builder.AddComponentParameter(__seq2, "Width", __arg2);
            __builder.AddComponentParameter(__seq3, "Enabled", __arg3);
            __builder.AddComponentParameter(__seq4, "Placeholder", __arg4);
            __builder.AddComponentParameter(__seq5, "Value", __arg5);
            __builder.AddComponentParameter(__seq6, "ValueChanged", __arg6);
            __builder.AddComponentParameter(__seq7, "ValueExpression", __arg7);
            __builder.AddComponentParameter(__seq8, "ItemTemplate", __arg8);
            __builder.CloseComponent();
        }
    }
}
