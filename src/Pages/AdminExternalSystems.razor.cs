/*
 * Renders the global-admin page for external systems: an admin submenu, a button that starts a new
 * entry, and a Telerik grid whose rows can be edited inline. BuildRenderTree writes the page and
 * hands BuildColumns to the grid, which calls it to lay out the columns. Small helpers build the
 * repeated pieces: menu links, filter text boxes, read-only and editable checkboxes, and command
 * buttons. The row data, the filter strings, the grid reference and the add, create, update and
 * delete handlers come from the base class. Edits write straight into the ExternalSystemViewModel
 * of the row being edited.
 */
using CECommon;
using Microsoft.AspNetCore.Authorization;
using CyteNix.Data.Admin;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using MatBlazor;
using CEStructures;
using ITfoxtec.Identity.Saml2.Schemas.Metadata;
using System;
using System.Linq.Expressions;
using Telerik.Blazor;
using Telerik.DataSource;
using Telerik.DataSource.Extensions;
using Telerik.Blazor.Components;
using Microsoft.AspNetCore.Components.Web;
using ICSharpCode.SharpZipLib.Core;

namespace CyteNix.Pages
{
    /// <summary>
    /// The three Authorize attributes are combined, so a user must be signed in and must satisfy
    /// both the AppAdmin and the ClaimGlobalAdmin policies before the route opens.
    /// </summary>
    [Authorize]
    [Authorize(Policy = "AppAdmin")]
    [Authorize(Policy = "ClaimGlobalAdmin")]
    [Route("/adminexternalsystems")]
    public class AdminExternalSystems : AdminExternalSystemsModel
    {
        /// <summary>
        /// The localizer is typed on the AdminRoles resource, so the menu labels and the Tenants
        /// column title are looked up there.
        /// </summary>
        [Inject] private IStringLocalizer <AdminRoles> L { get; set; } = default!;

        /// <summary>
        /// A zero-size, hidden SVG sprite whose symbols (icon-edit, icon-delete, icon-save,
        /// icon-cancel, icon-add_circle_outline, icon-copy) are drawn by the buttons through use
        /// references. The same string also links the admin stylesheet.
        /// </summary>
        private const string IconSymbols = "<svg aria-hidden=\"true\" style=\"position: absolute; width: 0; height: 0; overflow: hidden;\" version=\"1.1\" xmlns=\"http://www.w3.org/2000/svg\" xmlns:xlink=\"http://www.w3.org/1999/xlink\"><defs><symbol id=\"icon-edit\" viewBox=\"0 0 32 32\"><path d=\"M4 23v5h5l14.747-14.747-5-5-14.747 14.747zM27.613 9.387c0.52-0.52 0.52-1.36 0-1.880l-3.12-3.12c-0.52-0.52-1.36-0.52-1.88 0l-2.44 2.44 5 5 2.44-2.44z\"></path></symbol>\r\n        <symbol id=\"icon-delete\" viewBox=\"0 0 32 32\"><path d=\"M8 25.333c0 1.467 1.2 2.667 2.667 2.667h10.667c1.467 0 2.667-1.2 2.667-2.667v-16h-16v16zM25.333 5.333h-4.667l-1.333-1.333h-6.667l-1.333 1.333h-4.667v2.667h18.667v-2.667z\"></path></symbol>\r\n        <symbol id=\"icon-save\" viewBox=\"0 0 32 32\"><path d=\"M22.667 4h-16c-1.48 0-2.667 1.2-2.667 2.667v18.667c0 1.467 1.187 2.667 2.667 2.667h18.667c1.467 0 2.667-1.2 2.667-2.667v-16l-5.333-5.333zM16 25.333c-2.213 0-4-1.787-4-4s1.787-4 4-4 4 1.787 4 4-1.787 4-4 4zM20 12h-13.333v-5.333h13.333v5.333z\"></path></symbol>\r\n        <symbol id=\"icon-cancel\" viewBox=\"0 0 32 32\"><path d=\"M16 2.667c-7.373 0-13.333 5.96-13.333 13.333s5.96 13.333 13.333 13.333 13.333-5.96 13.333-13.333-5.96-13.333-13.333-13.333zM22.667 20.787l-1.88 1.88-4.787-4.787-4.787 4.787-1.88-1.88 4.787-4.787-4.787-4.787 1.88-1.88 4.787 4.787 4.787-4.787 1.88 1.88-4.787 4.787 4.787 4.787z\"></path></symbol>\r\n        <symbol id=\"icon-add_circle_outline\" viewBox=\"0 0 32 32\"><path d=\"M17.333 9.333h-2.667v5.333h-5.333v2.667h5.333v5.333h2.667v-5.333h5.333v-2.667h-5.333v-5.333zM16 2.667c-7.36 0-13.333 5.973-13.333 13.333s5.973 13.333 13.333 13.333 13.333-5.973 13.333-13.333-5.973-13.333-13.333-13.333zM16 26.667c-5.88 0-10.667-4.787-10.667-10.667s4.787-10.667 10.667-10.667 10.667 4.787 10.667 10.667-4.787 10.667-10.667 10.667z\"></path></symbol>\r\n        <symbol id=\"icon-copy\" viewBox=\"0 0 24 24\"><path d=\"M16 1H4c-1.1 0-2 .9-2 2v14h2V3h12V1zm3 4H8c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h11c1.1 0 2-.9 2-2V7c0-1.1-.9-2-2-2zm0 16H8V7h11v14z\"></path></symbol></defs></svg>\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"css/Admin.css\">\r\n\r\n";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The sprite and stylesheet are written as raw markup first on every render, so the
            // #icon-... references used below resolve within the page.
            builder.AddMarkupContent(0, IconSymbols);
            // BuildSubMenu claims sequence numbers 1 to 49, which is why the markup after it
            // starts at 50.
            BuildSubMenu(builder);
            builder.AddMarkupContent(50, "\r\n\r\n");

            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "outer");
            builder.AddMarkupContent(53, "<div class=\"first title\">\r\n        Externe Systemen\r\n    </div> \r\n    ");
            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "third");
            builder.OpenElement(56, "button");
            builder.AddAttribute(57, "class", "btn btnprimary");
            // Clicking the button calls AddNewExternalSystem with the mouse event.
            builder.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddNewExternalSystem));
            builder.AddMarkupContent(59, "<svg class=\"icon\"><use xlink:href=\"#icon-add_circle_outline\"></use></svg>\r\n            ");
            builder.AddMarkupContent(60, "<span>Add External System</span>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The grid is rendered only after ExternalSystems is set. Until then the page shows
            // only the title and the add button.
            if (ExternalSystems != null)
            {
                builder.OpenComponent<TelerikGrid<ExternalSystemViewModel>>(61);
                builder.AddComponentParameter(62, "Data", ExternalSystems);
                // The height follows the viewport, for example a 1000px window gives a 742px grid.
                builder.AddComponentParameter(63, "Height", "calc(100vh - 258px)");
                // Paging is off, so every item in ExternalSystems sits in one scrolling grid.
                builder.AddComponentParameter(64, "Pageable", false);
                builder.AddComponentParameter(65, "Sortable", true);
                builder.AddComponentParameter(66, "Groupable", false);
                // In inline mode the grid raises OnUpdate for an existing row and OnCreate for a
                // new row when Save is pressed. Both hand the edited item to the handlers in
                // GridCommandEventArgs.
                builder.AddComponentParameter(67, "EditMode", GridEditMode.Inline);
                builder.AddComponentParameter(68, "Class", "bottomBorder usergrid");
                builder.AddComponentParameter(69, "OnUpdate", EventCallback.Factory.Create<GridCommandEventArgs>(this, UpdateHandler));
                builder.AddComponentParameter(70, "OnCreate", EventCallback.Factory.Create<GridCommandEventArgs>(this, CreateHandler));
                // The filter row shows a cell under each filterable column. Name, Notes and
                // Tenants supply their own cells through FilterCell.
                builder.AddComponentParameter(71, "FilterMode", GridFilterMode.FilterRow);
                builder.AddComponentParameter(72, "GridColumns", (RenderFragment)BuildColumns);
                // After each render the grid instance is stored in GridRef, so code holding that
                // field reaches this grid.
                builder.AddComponentReferenceCapture(243, component => GridRef = (TelerikGrid<ExternalSystemViewModel>)component);
                builder.CloseComponent();
            }
        }

        private void BuildSubMenu(RenderTreeBuilder builder)
        {
            builder.OpenElement(1, "nav");
            builder.AddAttribute(2, "class", "submenu");
            builder.AddAttribute(3, "aria-label", "Sub navigation");
            builder.OpenElement(4, "ul");
            AddMenuLink(builder, 5, "/adminusers", L["Users"]);
            // The Groups link appears only for Forms, ActiveDirectory or Mixed authentication. For
            // other types its numbers 9 to 12 go unused, and the later links keep their fixed
            // numbers.
            if (Global.AuthenticationType == AuthenticationTypes.Forms
                || Global.AuthenticationType == AuthenticationTypes.ActiveDirectory
                || Global.AuthenticationType == AuthenticationTypes.Mixed)
            {
                AddMenuLink(builder, 9, "/admingroups", L["Groups"]);
            }
            AddMenuLink(builder, 13, "/adminroles", L["Roles"]);
            builder.AddMarkupContent(17, "\r\n        ");
            AddMenuLink(builder, 18, "/admindeps", L["Departments"]);
            builder.AddMarkupContent(22, "\r\n        ");
            AddMenuLink(builder, 23, "/admintenants", L["Tenants"]);
            builder.AddMarkupContent(27, "\r\n        ");
            AddMenuLink(builder, 28, "/adminprojects", L["Projects"]);
            builder.AddMarkupContent(32, "\r\n        ");
            AddMenuLink(builder, 33, "/adminaccounts", L["Accounts"]);
            builder.AddMarkupContent(37, "\r\n        ");
            AddMenuLink(builder, 38, "/adminworkflows", L["Workflows"]);
            builder.AddMarkupContent(42, "\r\n        ");
            AddMenuLink(builder, 43, "/adminservices", L["Services"]);
            builder.AddMarkupContent(47, "\r\n        ");
            // This page's entry is written as fixed markup with the active class rather than
            // through AddMenuLink, so it is always highlighted here.
            builder.AddMarkupContent(48, "<li class=\"active\"><a href=\"/adminexternalsystems\">Externe Systemen</a></li>\r\n        ");
            builder.AddMarkupContent(49, "<li><a href=\"/adminsettings\">Settings</a></li>");
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Takes four sequence numbers, from sequence to sequence+3, which is why the callers step
        /// by four or more (5, 9, 13, 18...). The text is added as content, so it is HTML-encoded,
        /// unlike the fixed markup entries.
        /// </summary>
        private static void AddMenuLink(RenderTreeBuilder builder, int sequence, string href, string text)
        {
            builder.OpenElement(sequence, "li");
            builder.OpenElement(sequence + 1, "a");
            builder.AddAttribute(sequence + 2, "href", href);
            builder.AddContent(sequence + 3, text);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Column order here is the order on screen. Each helper call gets a base number and a free
        /// range after it, so the numbers keep rising through the method.
        /// </summary>
        private void BuildColumns(RenderTreeBuilder builder)
        {
            builder.OpenComponent<GridColumn>(73);
            builder.AddComponentParameter(74, "Field", "Id");
            builder.AddComponentParameter(75, "Title", "Id");
            builder.AddComponentParameter(76, "Width", "320px");
            builder.AddComponentParameter(77, "Filterable", false);
            builder.CloseComponent();
            builder.AddMarkupContent(78, "\r\n            \r\n            ");

            builder.OpenComponent<GridColumn>(79);
            builder.AddComponentParameter(80, "Field", "Name");
            builder.AddComponentParameter(81, "Title", "Naam");
            builder.AddComponentParameter(82, "Width", "200px");
            builder.AddComponentParameter(83, "Editable", true);
            // FilterCell uses 85 to 92 and reads and writes FilterValString1, so the next free
            // number is 93.
            builder.AddComponentParameter(84, "FilterCellTemplate", FilterCell(85, () => FilterValString1, value => FilterValString1 = value, () => FilterValString1));
            builder.CloseComponent();
            builder.AddMarkupContent(93, "\r\n\r\n            ");

            builder.OpenComponent<GridColumn>(94);
            builder.AddComponentParameter(95, "Field", "ClientSecret");
            builder.AddComponentParameter(96, "Title", "Client Secret");
            builder.AddComponentParameter(97, "Editable", true);
            builder.AddComponentParameter(98, "Width", "200px");
            // The read view always shows the same dot mask, so the stored secret never reaches the
            // page outside edit mode.
            builder.AddComponentParameter(99, "Template", (RenderFragment<object>)(context => cell =>
            {
                cell.AddMarkupContent(100, "<span>••••••••</span>");
            }));
            builder.AddComponentParameter(101, "EditorTemplate", (RenderFragment<object>)(context => cell =>
            {
                // context is the row item the grid hands to the template, and edits are made on
                // that object.
                var es = context as ExternalSystemViewModel;
                cell.OpenComponent<TelerikTextBox>(102);
                cell.AddComponentParameter(103, "Width", "100%");
                // Password mode masks the typed characters in the editor as well.
                cell.AddComponentParameter(104, "Password", true);
                cell.AddComponentParameter(105, "Value", es.ClientSecret);
                // Each change is written straight into the row model. ValueExpression names the
                // same property so the edit form can match it to the field.
                cell.AddComponentParameter(106, "ValueChanged", EventCallback.Factory.Create<string>(this, value => es.ClientSecret = value));
                cell.AddComponentParameter(107, "ValueExpression", (Expression<Func<string>>)(() => es.ClientSecret));
                cell.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(108, "\r\n            ");

            builder.OpenComponent<GridColumn>(109);
            builder.AddComponentParameter(110, "Field", "AllowUserCreation");
            builder.AddComponentParameter(111, "Title", "Gebruiker aanmaken");
            builder.AddComponentParameter(112, "Width", "150px");
            builder.AddComponentParameter(113, "Filterable", false);
            // ReadOnlyCheckBox takes 115 to 120, so EditorTemplate continues at 121.
            // CheckBoxEditor then takes 122 to 128, and the markup continues at 129.
            builder.AddComponentParameter(114, "Template", ReadOnlyCheckBox(115, es => es.AllowUserCreation));
            builder.AddComponentParameter(121, "EditorTemplate", CheckBoxEditor(122, es => es.AllowUserCreation, (es, value) => es.AllowUserCreation = value));
            builder.CloseComponent();
            builder.AddMarkupContent(129, "\r\n            ");

            builder.OpenComponent<GridColumn>(130);
            builder.AddComponentParameter(131, "Field", "IsActive");
            builder.AddComponentParameter(132, "Title", "Active");
            builder.AddComponentParameter(133, "Width", "100px");
            builder.AddComponentParameter(134, "Filterable", false);
            // Same layout as the previous column, shifted to 136 to 141 and 143 to 149.
            builder.AddComponentParameter(135, "Template", ReadOnlyCheckBox(136, es => es.IsActive));
            builder.AddComponentParameter(142, "EditorTemplate", CheckBoxEditor(143, es => es.IsActive, (es, value) => es.IsActive = value));
            builder.CloseComponent();
            builder.AddMarkupContent(150, "\r\n            ");

            builder.OpenComponent<GridColumn>(151);
            builder.AddComponentParameter(152, "Field", "Notes");
            builder.AddComponentParameter(153, "Title", "Notes");
            builder.AddComponentParameter(154, "Editable", true);
            builder.AddComponentParameter(155, "Width", "auto");
            builder.AddComponentParameter(156, "EditorTemplate", (RenderFragment<object>)(context => cell =>
            {
                var es = context as ExternalSystemViewModel;
                cell.OpenComponent<TelerikTextArea>(157);
                cell.AddComponentParameter(158, "Width", "100%");
                cell.AddComponentParameter(159, "Rows", (int?)3);
                cell.AddComponentParameter(160, "Value", es.Notes);
                cell.AddComponentParameter(161, "ValueChanged", EventCallback.Factory.Create<string>(this, value => es.Notes = value));
                cell.AddComponentParameter(162, "ValueExpression", (Expression<Func<string>>)(() => es.Notes));
                cell.CloseComponent();
            }));
            // Notes keeps the grid's default read view. Only editing and filtering are customised,
            // with the filter bound to FilterValString2 on 164 to 171.
            builder.AddComponentParameter(163, "FilterCellTemplate", FilterCell(164, () => FilterValString2, value => FilterValString2 = value, () => FilterValString2));
            builder.CloseComponent();
            builder.AddMarkupContent(172, "\r\n            ");

            builder.OpenComponent<GridColumn>(173);
            builder.AddComponentParameter(174, "Field", "TenantsString");
            // The localized value is cast to string because the Title parameter takes a plain
            // string.
            builder.AddComponentParameter(175, "Title", (string)L["Tenants"]);
            builder.AddComponentParameter(176, "Width", "auto");
            builder.AddComponentParameter(177, "EditorTemplate", (RenderFragment<object>)(context => cell =>
            {
                var externalSystem = context as ExternalSystemViewModel;
                cell.OpenComponent<TelerikMultiSelect<string, string>>(178);
                // The options are AllTenantStrings, while Value and ValueChanged read and replace
                // the row's Tenants list as a whole.
                cell.AddComponentParameter(179, "Data", AllTenantStrings);
                // AutoClose is off so the list stays open while several tenants are ticked.
                cell.AddComponentParameter(180, "AutoClose", false);
                cell.AddComponentParameter(181, "Width", "100%");
                cell.AddComponentParameter(182, "Placeholder", "Selecteer tenants");
                cell.AddComponentParameter(183, "Value", externalSystem.Tenants);
                cell.AddComponentParameter(184, "ValueChanged", EventCallback.Factory.Create<System.Collections.Generic.List<string>>(this, value => externalSystem.Tenants = value));
                cell.AddComponentParameter(185, "ValueExpression", (Expression<Func<System.Collections.Generic.List<string>>>)(() => externalSystem.Tenants));
                cell.AddComponentParameter(186, "ItemTemplate", (RenderFragment<string>)(tenant => item =>
                {
                    // The checkbox id is the tenant name with its spaces removed, so "North
                    // Office" gives "cbNorthOffice". The label's for attribute points at that id.
                    var checkBoxId = "cb" + tenant.Replace(" ", "");
                    item.OpenElement(187, "input");
                    item.AddAttribute(188, "type", "checkbox");
                    item.AddAttribute(189, "id", checkBoxId);
                    item.AddAttribute(190, "class", "k-checkbox");
                    // Whether the box shows as ticked comes from GetChecked, given the row's
                    // current Tenants list and this tenant.
                    item.AddAttribute(191, "checked", GetChecked(externalSystem.Tenants, tenant));
                    item.CloseElement();
                    item.AddMarkupContent(192, "\r\n                                ");
                    item.OpenElement(193, "label");
                    item.AddAttribute(194, "class", "k-checkbox-label");
                    item.AddAttribute(195, "for", checkBoxId);
                    item.AddContent(196, tenant);
                    item.CloseElement();
                }));
                cell.CloseComponent();
            }));
            // The filter for the tenants column edits FilterValString3, on numbers 198 to 205.
            builder.AddComponentParameter(197, "FilterCellTemplate", FilterCell(198, () => FilterValString3, value => FilterValString3 = value, () => FilterValString3));
            builder.CloseComponent();
            builder.AddMarkupContent(206, "\r\n\r\n            ");

            // Edit and Delete show only while a row is being read. Cancel and Save have ShowInEdit
            // and show only while it is edited. Edit, Cancel and Save use the grid's built-in
            // commands, and Delete alone gets its own handler.
            builder.OpenComponent<GridCommandColumn>(207);
            builder.AddComponentParameter(208, "Width", "114px");
            builder.AddComponentParameter(209, "Title", "Actions");
            builder.AddComponentParameter(210, "ChildContent", (RenderFragment<object>)(context => cell =>
            {
                cell.OpenElement(211, "div");
                cell.AddAttribute(212, "style", "display: inline-flex; flex-wrap:nowrap;");
                AddCommandButton(cell, 213, "Edit", "Edit External System", "icon-edit", false, null);
                cell.AddMarkupContent(219, "\r\n                    ");
                AddCommandButton(cell, 220, "Cancel", "Cancel", "icon-cancel", true, null);
                cell.AddMarkupContent(227, "\r\n                    ");
                AddCommandButton(cell, 228, "Delete", "Delete External System", "icon-delete", false,
                    EventCallback.Factory.Create<GridCommandEventArgs>(this, DeleteHandler));
                cell.AddMarkupContent(235, "\r\n                    ");
                AddCommandButton(cell, 236, "Save", "Save", "icon-save", true, null);
                cell.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Returns a filter cell template bound to one filter string through getValue and setValue.
        /// The template uses sequence to sequence+7.
        /// </summary>
        private RenderFragment<FilterCellTemplateContext> FilterCell(int sequence, Func<string> getValue, Action<string> setValue, Expression<Func<string>> valueExpression)
        {
            return context => cell =>
            {
                // Each filter cell writes its context into this shared field when it renders, so
                // the field holds the context of the cell rendered most recently.
                theFilterContext = context;
                cell.OpenElement(sequence, "div");
                cell.AddAttribute(sequence + 1, "style", "flex-grow: 1;");
                // The handler sits on the wrapping div, so key presses from the text box inside
                // bubble up to it and reach FilterOnEnter.
                cell.AddAttribute(sequence + 2, "onkeypress", EventCallback.Factory.Create<KeyboardEventArgs>(this, args => FilterOnEnter(args)));
                cell.OpenComponent<TelerikTextBox>(sequence + 3);
                cell.AddComponentParameter(sequence + 4, "Width", "100%");
                // The value is read from the bound field on each render. Every change is written
                // back through setValue, so the field always holds the typed text.
                cell.AddComponentParameter(sequence + 5, "Value", getValue());
                cell.AddComponentParameter(sequence + 6, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
                cell.AddComponentParameter(sequence + 7, "ValueExpression", valueExpression);
                cell.CloseComponent();
                cell.CloseElement();
            };
        }

        /// <summary>
        /// Shows a boolean of the row as a dimmed checkbox that does not change, using sequence to
        /// sequence+5.
        /// </summary>
        private static RenderFragment<object> ReadOnlyCheckBox(int sequence, Func<ExternalSystemViewModel, bool> getValue)
        {
            return context => cell =>
            {
                var es = context as ExternalSystemViewModel;
                cell.OpenElement(sequence, "input");
                cell.AddAttribute(sequence + 1, "type", "checkbox");
                cell.AddAttribute(sequence + 2, "checked", getValue(es));
                // The inline script returns false, which stops the browser from toggling the box,
                // so the shown state always matches the model.
                cell.AddAttribute(sequence + 3, "onclick", "return false;");
                cell.AddAttribute(sequence + 4, "class", "k-checkbox");
                cell.AddAttribute(sequence + 5, "style", "align-self: center; opacity:0.5");
                cell.CloseElement();
            };
        }

        /// <summary>
        /// Builds an editable checkbox for one boolean of the row, using sequence to sequence+6.
        /// Changes go to setValue together with that row.
        /// </summary>
        private RenderFragment<object> CheckBoxEditor(int sequence, Func<ExternalSystemViewModel, bool> getValue, Action<ExternalSystemViewModel, bool> setValue)
        {
            return context => cell =>
            {
                var es = context as ExternalSystemViewModel;
                cell.OpenElement(sequence, "input");
                cell.AddAttribute(sequence + 1, "type", "checkbox");
                cell.AddAttribute(sequence + 2, "checked", getValue(es));
                cell.AddAttribute(sequence + 3, "class", "k-checkbox");
                cell.AddAttribute(sequence + 4, "style", "align-self: center");
                // The current value is written through BindConverter, the same formatting Blazor
                // binding uses, so the attribute and the change handler agree on the text.
                cell.AddAttribute(sequence + 5, "value", BindConverter.FormatValue(getValue(es), null));
                // The binder parses the incoming change value as a bool and passes it to setValue
                // with the row. The current value is given as the fallback.
                cell.AddAttribute(sequence + 6, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => setValue(es, value), getValue(es), null));
                // This marks value as the attribute the change event updates, so the renderer
                // keeps it in step with what the browser reports.
                cell.SetUpdatesAttributeName("value");
                cell.CloseElement();
            };
        }

        /// <summary>
        /// Adds one grid command button using sequence to sequence+7. The optional parameters leave
        /// their numbers unused when skipped.
        /// </summary>
        private static void AddCommandButton(RenderTreeBuilder builder, int sequence, string command, string title, string icon, bool showInEdit, EventCallback<GridCommandEventArgs>? onClick)
        {
            builder.OpenComponent<GridCommandButton>(sequence);
            builder.AddComponentParameter(sequence + 1, "Command", command);
            builder.AddComponentParameter(sequence + 2, "Class", "iconbutton");
            // ShowInEdit is set only when true, so the grid's default visibility applies
            // otherwise.
            if (showInEdit)
            {
                builder.AddComponentParameter(sequence + 3, "ShowInEdit", true);
            }
            // With no callback the button has no OnClick and relies on the grid's own handling of
            // its command name.
            if (onClick.HasValue)
            {
                builder.AddComponentParameter(sequence + 4, "OnClick", onClick.Value);
            }
            builder.AddComponentParameter(sequence + 5, "Title", title);
            builder.AddComponentParameter(sequence + 6, "ChildContent", (RenderFragment)(content =>
            {
                // The icon name is joined into the use reference, so it must match a symbol id
                // defined in IconSymbols.
                content.AddMarkupContent(sequence + 7, "<svg class=\"icon\"><use xlink:href=\"#" + icon + "\"></use></svg>");
            }));
            builder.CloseComponent();
        }
    }
}
