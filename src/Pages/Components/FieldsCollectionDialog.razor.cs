/*
 * Shows the field collection of a batch or document in a modal Telerik window. The window is
 * visible while either IsShowBatchFieldsCollectionDialog or IsShowDocumentFieldsCollectionDialog
 * on the IBatchViewModel is true, and OnClose clears both flags, so it does not matter which one
 * opened it. The content is a read-only grid over ViewModel.FieldInfoCollection with key, value,
 * display value and description columns, titled through the localizer typed on this component.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

using CyteNix.Data;

using Telerik.Blazor;
using Telerik.Blazor.Components;

namespace CyteNix.Pages.Components
{
    [Authorize]
    public class FieldsCollectionDialog : ComponentBase
    {
        [Parameter]
        public IBatchViewModel ViewModel { get; set; }
        [Inject]
        private IStringLocalizer<FieldsCollectionDialog> L { get; set; }

        /// <summary>
        /// Receives the grid instance through the reference capture in the window content.
        /// </summary>
        TelerikGrid<FieldCollInfo> Grid;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<style></style>\r\n\r\n");
            builder.OpenComponent<TelerikWindow>(1);
            // Recomputed on every render from the two view-model flags, for example batch true and
            // document false gives true; the window closes only after both are false and this
            // component re-renders.
            builder.AddComponentParameter(2, "Visible", ViewModel.IsShowBatchFieldsCollectionDialog || ViewModel.IsShowDocumentFieldsCollectionDialog);
            builder.AddComponentParameter(3, "Width", "70%");
            builder.AddComponentParameter(4, "Height", "80vh");
            builder.AddComponentParameter(5, "Modal", true);
            builder.AddAttribute(6, "WindowTitle", (RenderFragment)(title =>
            {
                title.OpenElement(7, "strong");
                title.AddContent(8, L["FieldsCollection_Title"].Value);
                title.CloseElement();
            }));
            builder.AddAttribute(9, "WindowActions", (RenderFragment)(actions =>
            {
                // Maximize needs no handler, since only its built-in name is passed.
                actions.OpenComponent<WindowAction>(10);
                actions.AddComponentParameter(11, "Name", "Maximize");
                actions.CloseComponent();

                actions.OpenComponent<WindowAction>(13);
                actions.AddComponentParameter(14, "Name", "Close");
                // The Close action goes through OnClose, and the EventCallback targets this
                // component, so it re-renders with Visible now false.
                actions.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClose));
                actions.CloseComponent();
            }));
            builder.AddAttribute(16, "WindowContent", (RenderFragment)(content =>
            {
                content.OpenComponent<TelerikGrid<FieldCollInfo>>(17);
                // The grid shows whatever FieldInfoCollection holds at render time, with paging
                // and sorting turned off.
                content.AddComponentParameter(18, "Data", ViewModel.FieldInfoCollection);
                content.AddComponentParameter(19, "Height", "93%");
                content.AddComponentParameter(20, "Pageable", false);
                content.AddComponentParameter(21, "Sortable", false);
                content.AddComponentParameter(22, "GridColumns", (RenderFragment)(columns =>
                {
                    columns.OpenComponent<GridColumn>(23);
                    // Field names such as Key, Value, DisplayValue and DescriptionValue must match
                    // FieldCollInfo properties, because the grid binds columns by name.
                    columns.AddComponentParameter(24, "Field", "Key");
                    columns.AddComponentParameter(25, "Width", "Field");
                    columns.CloseComponent();

                    columns.OpenComponent<GridColumn>(27);
                    columns.AddComponentParameter(28, "Field", "Value");
                    columns.AddComponentParameter(29, "Title", L["Fields_Header_Value"].Value);
                    // Grouping is switched off only for the Value column.
                    columns.AddComponentParameter(30, "Groupable", false);
                    columns.AddComponentParameter(31, "Width", "auto");
                    columns.CloseComponent();

                    columns.OpenComponent<GridColumn>(33);
                    columns.AddComponentParameter(34, "Field", "DisplayValue");
                    columns.AddComponentParameter(35, "Title", L["Fields_Header_DisplayValue"].Value);
                    columns.AddComponentParameter(36, "Width", "auto");
                    columns.CloseComponent();

                    columns.OpenComponent<GridColumn>(38);
                    columns.AddComponentParameter(39, "Field", "DescriptionValue");
                    columns.AddComponentParameter(40, "Title", L["Fields_Header_DescriptionValue"].Value);
                    columns.AddComponentParameter(41, "Width", "auto");
                    columns.CloseComponent();
                }));
                content.AddComponentReferenceCapture(42, reference => Grid = (TelerikGrid<FieldCollInfo>)reference);
                content.CloseComponent();

                content.AddMarkupContent(43, "<div id=\"grid-databound-dataitems\"></div>");
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Clears both flags rather than just the one that opened the window, so whichever dialog
        /// was showing is hidden.
        /// </summary>
        public void OnClose()
        {
            ViewModel.IsShowBatchFieldsCollectionDialog = false;
            ViewModel.IsShowDocumentFieldsCollectionDialog = false;
        }
    }
}
