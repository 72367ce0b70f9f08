/*
 * Renders the user-import dialog over the AdminUsersModel given as ViewModel, building the render
 * tree by hand. ViewModel.ImportUsersDialogVm acts as the open/closed state: a non-null value
 * shows the overlay window, and the header close button and the cancel button both null it to hide
 * the dialog. Loading calls LoadUsers on that sub-model and re-renders, after which ImportUsers
 * fills a four-column grid with multi-row selection, unless ScopeMessage is set and is shown as a
 * heading instead. The primary button forwards the selected rows to ViewModel.HandleImportUsers.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

using CyteNix.Data.Admin.Dialogs;

using Telerik.Blazor;
using Telerik.Blazor.Components;

namespace CyteNix.Pages.Admin
{
    [Authorize]
    public class ImportUsersDialog : ImportUsersDialogModel
    {
        /// <summary>
        /// Resource keys such as ImportUsers_Title and the column titles are resolved through the
        /// localizer typed on AdminRoles.
        /// </summary>
        [Inject]
        private IStringLocalizer<AdminRoles> L { get; set; }

        /// <summary>
        /// Assigned from the grid's reference capture; it stays null until a grid has actually
        /// rendered, which the import handler guards against.
        /// </summary>
        protected TelerikGrid<ImportUser> theGridReference;

        /// <summary>
        /// Each literal sequence number identifies one source position for render diffing, so added
        /// elements need fresh unique literals; gaps such as 11, 41 or 70 are fine.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "k-dialog-wrapper");
            // Visibility is pure CSS on an always-present wrapper: a null ImportUsersDialogVm
            // gives "display: none;" and a non-null one gives "display: block;".
            builder.AddAttribute(2, "style", "display: " + (ViewModel.ImportUsersDialogVm != null ? "block" : "none") + ";");
            builder.AddMarkupContent(3, "<div class=\"k-overlay\"></div>\r\n    ");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "k-window k-centered");
            builder.AddAttribute(6, "style", "width: 90vw;");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "windowheader");
            builder.OpenElement(9, "div");
            builder.AddContent(10, L["ImportUsers_Title"].Value);
            builder.CloseElement();
            builder.OpenElement(12, "button");
            builder.AddAttribute(13, "class", "iconbutton btnwindowclose");
            builder.AddAttribute(14, "style", "margin-left:auto;");
            builder.AddAttribute(15, "title", L["Button_Group_Discard"].Value);
            // Nulling the sub-model is what closes the dialog; the EventCallback targets this
            // component, so it re-renders and the wrapper switches to display none.
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.ImportUsersDialogVm = null; }));
            builder.AddMarkupContent(17, "<svg class=\"icon\" style=\"width: 36px; height: 36px;\"><use xlink:href=\"#icon-windowclose\"></use></svg>");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(18, "\r\n\r\n        <div class=\"hl\"></div>\r\n\r\n        ");

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "windowbody");
            builder.AddAttribute(21, "style", "padding:40px; display:block;");
            builder.OpenElement(22, "button");
            builder.AddAttribute(23, "class", "btn btnsecondary");
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
            {
                // Relies on ImportUsersDialogVm being non-null, which is the case whenever the
                // dialog is shown; the explicit StateHasChanged makes the grid pick up the loaded
                // ImportUsers.
                await ViewModel.ImportUsersDialogVm.LoadUsers();
                StateHasChanged();
            }));
            builder.AddContent(25, L["LoadUsers"].Value);
            builder.CloseElement();
            // Without a sub-model only the load button is emitted in the body.
            if (ViewModel.ImportUsersDialogVm != null)
            {
                // When ScopeMessage holds text, the heading replaces the grid, so this render
                // captures no grid reference.
                if (ViewModel.ImportUsersDialogVm.ScopeMessage == null)
                {
                    builder.OpenComponent<TelerikGrid<ImportUser>>(26);
                    builder.AddComponentParameter(27, "Data", ViewModel.ImportUsersDialogVm.ImportUsers);
                    builder.AddComponentParameter(28, "Height", "400px");
                    // Paging is off and the height is fixed at 400px, so all loaded users scroll
                    // in one list, with sorting and a filter row handled by the grid.
                    builder.AddComponentParameter(29, "Pageable", false);
                    builder.AddComponentParameter(30, "Sortable", true);
                    // Multiple selection is what populates SelectedItems for the import button.
                    builder.AddComponentParameter(31, "SelectionMode", GridSelectionMode.Multiple);
                    builder.AddComponentParameter(32, "Navigable", false);
                    builder.AddComponentParameter(33, "Class", "bottomBorder usergrid usergridnomargin");
                    builder.AddComponentParameter(34, "FilterMode", GridFilterMode.FilterRow);
                    // Each column's Field must name a property of ImportUser, because the grid
                    // binds by property name; titles come from the localizer, so they follow the
                    // current culture.
                    builder.AddComponentParameter(35, "GridColumns", (RenderFragment)(columns =>
                    {
                        columns.OpenComponent<GridColumn>(36);
                        columns.AddComponentParameter(37, "Field", "UserName");
                        columns.AddComponentParameter(38, "Title", L["UserName"].Value);
                        columns.AddComponentParameter(39, "Editable", false);
                        columns.AddComponentParameter(40, "Width", "auto");
                        columns.CloseComponent();

                        columns.OpenComponent<GridColumn>(42);
                        columns.AddComponentParameter(43, "Field", "Email");
                        columns.AddComponentParameter(44, "Title", L["Email"].Value);
                        columns.AddComponentParameter(45, "Editable", false);
                        columns.AddComponentParameter(46, "Width", "auto");
                        columns.CloseComponent();

                        columns.OpenComponent<GridColumn>(48);
                        columns.AddComponentParameter(49, "Field", "FirstName");
                        columns.AddComponentParameter(50, "Title", L["FirstName"].Value);
                        columns.AddComponentParameter(51, "Editable", false);
                        columns.AddComponentParameter(52, "Width", "auto");
                        columns.CloseComponent();

                        columns.OpenComponent<GridColumn>(54);
                        columns.AddComponentParameter(55, "Field", "LastName");
                        columns.AddComponentParameter(56, "Title", L["LastName"].Value);
                        columns.AddComponentParameter(57, "Editable", false);
                        columns.AddComponentParameter(58, "Width", "auto");
                        columns.CloseComponent();
                    }));
                    builder.AddComponentReferenceCapture(59, reference => theGridReference = (TelerikGrid<ImportUser>)reference);
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenElement(60, "h1");
                    builder.AddContent(61, ViewModel.ImportUsersDialogVm.ScopeMessage);
                    builder.CloseElement();
                }
            }
            builder.CloseElement();

            builder.AddMarkupContent(62, "\r\n\r\n        <div class=\"hl\"></div>\r\n\r\n        ");

            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "windowfooter");
            builder.AddAttribute(65, "style", "padding-right: 40px;");
            builder.OpenElement(66, "button");
            builder.AddAttribute(67, "class", "btn btnsecondary");
            builder.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.ImportUsersDialogVm = null; }));
            builder.AddContent(69, L["Button_Cancel"].Value);
            builder.CloseElement();
            builder.OpenElement(71, "button");
            builder.AddAttribute(72, "class", "btn btnprimary");
            builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
            {
                // Nothing to import while no grid has rendered, for example when only ScopeMessage
                // has been shown.
                if (theGridReference == null)
                {
                    return;
                }
                // Hands over every currently selected row, possibly none; closing the dialog
                // afterwards is not done here.
                await ViewModel.HandleImportUsers(theGridReference.SelectedItems);
            }));
            builder.AddContent(74, L["ImportSelectedUsers"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
