/*
 * Renders the group-import dialog as a hand-built render tree over the AdminGroupsModel passed in
 * as ViewModel. Whether the dialog shows depends only on ViewModel.ImportGroupsDialogVm: a
 * non-null value displays it, and the close and cancel buttons hide it by setting that property to
 * null. The load button fills the sub-model's ImportGroups, which feed a multi-select grid unless
 * ScopeMessage is set, in which case that message is shown instead. The primary button hands the
 * grid's selected rows to ViewModel.HandleImportGroups.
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
    public class ImportGroupsDialog : ImportGroupsDialogModel
    {
        /// <summary>
        /// Text comes from the localizer keyed on AdminRoles, so every resource key used below must
        /// exist in that resource set.
        /// </summary>
        [Inject]
        private IStringLocalizer<AdminRoles> L { get; set; }

        /// <summary>
        /// Filled by the reference capture on the grid and null until the grid has rendered at
        /// least once, which the import handler checks for.
        /// </summary>
        protected TelerikGrid<ImportGroup> theGridReference;

        /// <summary>
        /// Sequence numbers are literals the renderer uses to match frames between renders, so new
        /// elements need new unique literals rather than computed values; gaps such as 11 or 52 are
        /// harmless.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "k-dialog-wrapper");
            // The wrapper is always emitted and only hidden through CSS: a null
            // ImportGroupsDialogVm yields "display: none;", and any other value yields "display:
            // block;".
            builder.AddAttribute(2, "style", "display: " + (ViewModel.ImportGroupsDialogVm != null ? "block" : "none") + ";");
            builder.AddMarkupContent(3, "<div class=\"k-overlay\"></div>\r\n    ");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "k-window k-centered");
            builder.AddAttribute(6, "style", "width: 90vw;");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "windowheader");
            builder.OpenElement(9, "div");
            builder.AddContent(10, L["ImportGroups_Title"].Value);
            builder.CloseElement();
            builder.OpenElement(12, "button");
            builder.AddAttribute(13, "class", "iconbutton btnwindowclose");
            builder.AddAttribute(14, "style", "margin-left:auto;");
            builder.AddAttribute(15, "title", L["Button_Group_Discard"].Value);
            // Closing discards the sub-model rather than flipping a flag; because the callback
            // targets this component, it re-renders afterwards and the null hides the wrapper.
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.ImportGroupsDialogVm = null; }));
            builder.AddMarkupContent(17, "<svg class=\"icon\" style=\"width: 36px; height: 36px;\"><use xlink:href=\"#icon-windowclose\"></use></svg>");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(18, "\r\n\r\n        <div class=\"hl\"></div>\r\n\r\n        ");

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "windowbody");
            builder.AddAttribute(21, "style", "padding:40px; display:block");
            builder.OpenElement(22, "button");
            builder.AddAttribute(23, "class", "btn btnsecondary");
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
            {
                // Assumes ImportGroupsDialogVm is non-null, which holds while the dialog is
                // visible; StateHasChanged then re-renders so the grid shows the loaded
                // ImportGroups.
                await ViewModel.ImportGroupsDialogVm.LoadGroups();
                StateHasChanged();
            }));
            builder.AddContent(25, L["LoadGroups"].Value);
            builder.CloseElement();
            if (ViewModel.ImportGroupsDialogVm != null)
            {
                // A non-null ScopeMessage replaces the grid with a heading, so no grid reference
                // is captured from such a render.
                if (ViewModel.ImportGroupsDialogVm.ScopeMessage == null)
                {
                    builder.OpenComponent<TelerikGrid<ImportGroup>>(26);
                    builder.AddComponentParameter(27, "Data", ViewModel.ImportGroupsDialogVm.ImportGroups);
                    builder.AddComponentParameter(28, "Height", "400px");
                    // With no paging and a fixed 400px height, all loaded groups sit in one
                    // scrollable list, and sorting and row filtering happen inside the grid.
                    builder.AddComponentParameter(29, "Pageable", false);
                    builder.AddComponentParameter(30, "Sortable", true);
                    builder.AddComponentParameter(31, "SelectionMode", GridSelectionMode.Multiple);
                    builder.AddComponentParameter(32, "Navigable", false);
                    builder.AddComponentParameter(33, "Class", "bottomBorder usergrid usergridnomargin");
                    builder.AddComponentParameter(34, "FilterMode", GridFilterMode.FilterRow);
                    builder.AddComponentParameter(35, "GridColumns", (RenderFragment)(columns =>
                    {
                        columns.OpenComponent<GridColumn>(36);
                        // Field must match a property name on ImportGroup, because the grid binds
                        // columns by name.
                        columns.AddComponentParameter(37, "Field", "GroupName");
                        columns.AddComponentParameter(38, "Title", "Groupname");
                        columns.AddComponentParameter(39, "Editable", false);
                        columns.AddComponentParameter(40, "Width", "auto");
                        columns.CloseComponent();
                    }));
                    builder.AddComponentReferenceCapture(41, reference => theGridReference = (TelerikGrid<ImportGroup>)reference);
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenElement(42, "h1");
                    builder.AddContent(43, ViewModel.ImportGroupsDialogVm.ScopeMessage);
                    builder.CloseElement();
                }
            }
            builder.CloseElement();

            builder.AddMarkupContent(44, "\r\n\r\n            <div class=\"hl\"></div>\r\n\r\n            ");

            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "windowfooter");
            builder.AddAttribute(47, "style", "padding-right:40px;");
            builder.OpenElement(48, "button");
            builder.AddAttribute(49, "class", "btn btnsecondary");
            builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.ImportGroupsDialogVm = null; }));
            builder.AddContent(51, L["Button_Cancel"].Value);
            builder.CloseElement();
            builder.OpenElement(53, "button");
            builder.AddAttribute(54, "class", "btn btnprimary");
            builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
            {
                // No grid has rendered yet, for example when only ScopeMessage was ever shown, so
                // there is nothing to import.
                if (theGridReference == null)
                {
                    return;
                }
                // Passes the current multi-selection, which may be empty, to HandleImportGroups;
                // this handler does not close the dialog itself.
                await ViewModel.HandleImportGroups(theGridReference.SelectedItems);
            }));
            builder.AddContent(56, L["ImportSelectedGroups"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
