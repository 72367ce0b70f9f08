/*
 * Renders a modal dialog that lists pending listing changes under three tabs keyed "whitelist",
 * "blacklist" and "refusalground", each with its own columns, plus a search box, per-row and
 * select-all checkboxes, paging controls, and Cancel/Apply buttons. The component itself holds
 * only the active tab key and the search text. Selection, paging, counts and visibility all live
 * on ViewModel.BwListingChangesDetailsDialogVm, and each handler forwards to that object, passing
 * the current tab and search text where the call takes them. Switching tab, typing a search and
 * clearing the search each reset to the first page and then recompute the total count, in that
 * order. The markup is built on every render even while hidden, and visibility is switched through
 * CSS display.
 */
namespace CyteNix.Pages.ZoneSelection.Components
{
    using System.Globalization;
    using System.Linq;
    using System;

    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.Extensions.Localization;

    using Telerik.Blazor.Components;

    using ViewModels = CyteNix.Data.ZoneSelection;

    /// <summary>
    /// Component whose whole UI is built in BuildRenderTree below. The private handlers under it
    /// are wired to DOM events there through EventCallback.Factory with this component as receiver.
    /// </summary>
    [Authorize]
    public class BwListingChangesDetailsDialog : ComponentBase
    {
        /// <summary>
        /// Set by the parent. BuildRenderTree reads ViewModel.BwListingChangesDetailsDialogVm
        /// without a null-conditional when it sets the root class and style, so ViewModel must be
        /// non-null by the time the component renders. The event handlers, by contrast, all
        /// tolerate a null ViewModel or a null dialog view model.
        /// </summary>
        [Parameter]
        public ViewModels.ZoneSelectionBatchViewModel ViewModel { get; set; }

        /// <summary>
        /// Injected localizer typed to ZoneSelectionBatch. It supplies only the refusal-ground tab
        /// label, the existing/new column headers on that tab and the Cancel button text. The other
        /// labels in the markup are fixed strings.
        /// </summary>
        [Inject]
        private IStringLocalizer<ZoneSelectionBatch> L { get; set; }

        /// <summary>
        /// Key of the tab being shown, starting at "whitelist" so the first open shows that tab. It
        /// is also written to the root's data-tab attribute, which the CSS selectors use to pick
        /// column widths. In the header and body, any value other than "blacklist" or
        /// "refusalground" falls into the whitelist branch.
        /// </summary>
        private string ActiveTab = "whitelist";
        /// <summary>
        /// Kept as an empty string rather than null so it can be passed straight to the view
        /// model's filter and count methods and tested with IsNullOrWhiteSpace. One value is shared
        /// by all tabs, so switching tab keeps the filter.
        /// </summary>
        private string SearchText = "";

        /// <summary>
        /// Blazor calls this each time the parent supplies parameters, not only when the dialog
        /// opens. While IsVisible is true, pagination is therefore initialised again on every such
        /// pass. While the dialog is hidden, nothing happens here.
        /// </summary>
        protected override void OnParametersSet()
        {
            base.OnParametersSet();
            // Initialize pagination when dialog becomes visible
            if (ViewModel?.BwListingChangesDetailsDialogVm != null && ViewModel.BwListingChangesDetailsDialogVm.IsVisible)
            {
                InitializePagination();
            }
        }

        /// <summary>
        /// Initialises paging on the dialog view model first and then recomputes the total for the
        /// active tab. The count is computed under the current SearchText, so a filter left over
        /// from an earlier open still applies to the count.
        /// </summary>
        private void InitializePagination()
        {
            if (ViewModel?.BwListingChangesDetailsDialogVm != null)
            {
                ViewModel.BwListingChangesDetailsDialogVm.InitializePagination();
                ViewModel.BwListingChangesDetailsDialogVm.UpdateTotalCount(ActiveTab, SearchText);
            }
        }

        /// <summary>
        /// The new key is stored before UpdateTotalCount so that the count is taken for the tab
        /// just chosen. ResetToFirstPage runs first because a page index carried over from the
        /// previous tab could point past the rows of the new one.
        /// </summary>
        private void SetActiveTab(string tab)
        {
            ActiveTab = tab;
            if (ViewModel?.BwListingChangesDetailsDialogVm != null)
            {
                // Reset to first page when switching tabs
                ViewModel.BwListingChangesDetailsDialogVm.ResetToFirstPage();
                ViewModel.BwListingChangesDetailsDialogVm.UpdateTotalCount(ActiveTab, SearchText);
            }
            // Requests a re-render. The EventCallback that invoked this handler also re-renders
            // afterwards, and ComponentBase ignores a second request while one is still pending,
            // so only one render follows.
            StateHasChanged();
        }

        /// <summary>
        /// Fires on every keystroke through oninput. A null event value becomes "" so the filter
        /// never receives null. For example, typing "ab" calls this with "a" and then with "ab";
        /// each call returns to the first page and recounts the active tab under the new text.
        /// </summary>
        private void OnSearchInput(ChangeEventArgs e)
        {
            SearchText = e.Value?.ToString() ?? "";
            if (ViewModel?.BwListingChangesDetailsDialogVm != null)
            {
                ViewModel.BwListingChangesDetailsDialogVm.ResetToFirstPage();
                ViewModel.BwListingChangesDetailsDialogVm.UpdateTotalCount(ActiveTab, SearchText);
            }
            StateHasChanged();
        }

        /// <summary>
        /// Reached only from the clear button, which is rendered only while SearchText contains
        /// non-whitespace. Setting "" makes the input's value attribute render empty, and paging
        /// and count are reset just as for a typed search.
        /// </summary>
        private void ClearSearch()
        {
            SearchText = "";
            if (ViewModel?.BwListingChangesDetailsDialogVm != null)
            {
                ViewModel.BwListingChangesDetailsDialogVm.ResetToFirstPage();
                ViewModel.BwListingChangesDetailsDialogVm.UpdateTotalCount(ActiveTab, SearchText);
            }
            StateHasChanged();
        }

        /// <summary>
        /// Forwards the select-all state together with the current SearchText, so the view model
        /// sees the same filter that produced the visible list and the counts. The three toggle
        /// methods differ only in which view-model method they call.
        /// </summary>
        private void ToggleAllBlacklist(bool isSelected)
        {
            ViewModel?.BwListingChangesDetailsDialogVm?.ToggleAllBlacklist(isSelected, SearchText);
            StateHasChanged();
        }

        private void ToggleAllWhitelist(bool isSelected)
        {
            ViewModel?.BwListingChangesDetailsDialogVm?.ToggleAllWhitelist(isSelected, SearchText);
            StateHasChanged();
        }

        private void ToggleAllRefusalGround(bool isSelected)
        {
            ViewModel?.BwListingChangesDetailsDialogVm?.ToggleAllRefusalGround(isSelected, SearchText);
            StateHasChanged();
        }

        /// <summary>
        /// Only clears IsVisible. ActiveTab, SearchText and the IsSelected flags on the change
        /// objects are left as they are, so reopening shows the same tab, filter and selection. The
        /// re-render that hides the dialog comes from the EventCallback that invoked this method.
        /// </summary>
        private void CloseDialog()
        {
            if (ViewModel?.BwListingChangesDetailsDialogVm != null)
            {
                ViewModel.BwListingChangesDetailsDialogVm.IsVisible = false;
            }
        }

        /// <summary>
        /// Hands the whole apply step to ViewModel.HandleBwListingChangesDetails. This method
        /// neither hides the dialog nor resets any local state itself.
        /// </summary>
        private void ApplySelectedChanges()
        {
            ViewModel?.HandleBwListingChangesDetails();
        }

        /// <summary>
        /// Writes the new state straight onto the BwListingChange instance that the row's lambda
        /// captured, so the selection is kept on the item object itself rather than in this
        /// component.
        /// </summary>
        private void OnCheckboxChanged(ViewModels.Dialogs.BwListingChange change, bool isSelected)
        {
            change.IsSelected = isSelected;
            StateHasChanged();
        }

        /// <summary>
        /// The first argument of every builder call is a sequence number that the renderer uses to
        /// match old and new output when diffing. Each number is a fixed literal per source
        /// position, and loop bodies reuse the same numbers on every iteration. Inserting or
        /// reordering calls without keeping the numbers literal and increasing breaks that
        /// matching.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Style block emitted inside the component and scoped by #bwdetailsdialog. The
            // [data-tab] rules give each tab its column widths, and the header span positions
            // (nth-of-type) must line up with the row cell classes. Blacklist has four header
            // spans, whitelist five and refusal ground six, each counting the select-all span
            // first.
            __builder.AddMarkupContent(0, "<style>\r\n    #bwdetailsdialog .windowheader {\r\n        align-items: center;\r\n        gap: 50px;\r\n        opacity: unset;\r\n        font-size: 12px;\r\n    }\r\n\r\n    #bwdetailsdialog .windowheader .title {\r\n        font-size: 20px;\r\n        margin-right: 25px;\r\n    }\r\n\r\n    #bwdetailsdialog .windowheader .title .count {\r\n        font-weight: 400;\r\n    }\r\n\r\n    #bwdetailsdialog .windowheader .search {\r\n        display: inline-flex;\r\n        flex-grow: 1;\r\n    }\r\n\r\n    #bwdetailsdialog .windowheader .search input {\r\n        background: rgba(0,0,0,.1);\r\n        border-radius: 32px;\r\n        height: 32px;\r\n        padding: 0 25px;\r\n        margin-left: 0;\r\n        width: 100%;\r\n        border: none;\r\n    }\r\n\r\n    #bwdetailsdialog .tabsheader {\r\n        font-size: 14px;\r\n        gap: 10px;\r\n        padding: 0 16px;\r\n    }\r\n\r\n    #bwdetailsdialog .windowheader .tabs {        \r\n        display: flex;\r\n        font-weight: normal;\r\n        line-height: 32px;\r\n        gap: 20px;\r\n        margin-left: auto;\r\n    }\r\n\r\n    #bwdetailsdialog .windowheader .tabs .tab {\r\n        cursor: pointer;\r\n        padding: 8px;\r\n        width: 180px;\r\n        text-align: center;\r\n    }\r\n\r\n    #bwdetailsdialog .windowheader .tabs .tab.active {\r\n        color: #000;\r\n        border-bottom: 2px solid var(--color-bluedark);\r\n    }\r\n\r\n    #bwdetailsdialog .windowheader .select {\r\n        color: var(--color-greydark);\r\n        text-decoration: underline;\r\n        cursor: pointer;\r\n        padding: 20px;\r\n    }\r\n\r\n    #bwdetailsdialog .windowheader .select:hover {\r\n        color: var(--color-bluepressed);\r\n        text-decoration: none;\r\n    }\r\n\r\n    #bwdetailsdialog .close {\r\n        margin-left: auto;\r\n    }\r\n\r\n    #bwdetailsdialog .columnnames {\r\n        background: #ddd;\r\n        color: #888;\r\n        display: flex;\r\n        font-weight: 500;\r\n        padding: 8px 0 8px 0; /* Gelijke padding als .termrow */\r\n        align-items: center;\r\n        border-bottom: 1px solid #eee;\r\n    }\r\n\r\n    #bwdetailsdialog .columnnames span:nth-of-type(1),\r\n    #bwdetailsdialog .termrow .checkbox {\r\n        width: 40px;\r\n        text-align: center;\r\n        flex-shrink: 0;\r\n    }\r\n\r\n    #bwdetailsdialog .columnnames span:nth-of-type(2),\r\n    #bwdetailsdialog .termrow .term {\r\n        flex: 1;\r\n        margin-left: 20px;\r\n        font-weight: 500;\r\n        min-width: 0;\r\n        color: #666;\r\n    }\r\n\r\n    /* Blacklist layout (3 columns after checkbox) */\r\n    #bwdetailsdialog[data-tab=\"blacklist\"] .columnnames span:nth-of-type(3),\r\n    #bwdetailsdialog[data-tab=\"blacklist\"] .termrow .document {\r\n        width: 500px;\r\n        margin-left: 20px;\r\n        color: #666;\r\n        flex-shrink: 0;\r\n    }\r\n\r\n    #bwdetailsdialog[data-tab=\"blacklist\"] .columnnames span:nth-of-type(4),\r\n    #bwdetailsdialog[data-tab=\"blacklist\"] .termrow .page {\r\n        width: 80px;\r\n        margin-left: 20px;\r\n        color: #666;\r\n        flex-shrink: 0;\r\n    }\r\n\r\n    /* Whitelist layout (4 columns after checkbox) */\r\n    #bwdetailsdialog[data-tab=\"whitelist\"] .columnnames span:nth-of-type(3),\r\n    #bwdetailsdialog[data-tab=\"whitelist\"] .termrow .description {\r\n        width: 200px;\r\n        margin-left: 20px;\r\n        color: #666;\r\n        flex-shrink: 0;\r\n    }\r\n\r\n    #bwdetailsdialog[data-tab=\"whitelist\"] .columnnames span:nth-of-type(4),\r\n    #bwdetailsdialog[data-tab=\"whitelist\"] .termrow .document {\r\n        width: 400px;\r\n        margin-left: 20px;\r\n        color: #666;\r\n        flex-shrink: 0;\r\n    }\r\n\r\n    #bwdetailsdialog[data-tab=\"whitelist\"] .columnnames span:nth-of-type(5),\r\n    #bwdetailsdialog[data-tab=\"whitelist\"] .termrow .page {\r\n        width: 80px;\r\n        margin-left: 20px;\r\n        color: #666;\r\n        flex-shrink: 0;\r\n    }\r\n\r\n    /* Refusal ground layout (5 columns after checkbox) */\r\n    #bwdetailsdialog[data-tab=\"refusalground\"] .columnnames span:nth-of-type(3),\r\n    #bwdetailsdialog[data-tab=\"refusalground\"] .termrow .existing-description {\r\n        width: 150px;\r\n        margin-left: 20px;\r\n        color: #666;\r\n        flex-shrink: 0;\r\n    }\r\n\r\n    #bwdetailsdialog[data-tab=\"refusalground\"] .columnnames span:nth-of-type(4),\r\n    #bwdetailsdialog[data-tab=\"refusalground\"] .termrow .new-description {\r\n        width: 150px;\r\n        margin-left: 20px;\r\n        color: #666;\r\n        flex-shrink: 0;\r\n    }\r\n\r\n    #bwdetailsdialog[data-tab=\"refusalground\"] .columnnames span:nth-of-type(5),\r\n    #bwdetailsdialog[data-tab=\"refusalground\"] .termrow .document {\r\n        width: 350px;\r\n        margin-left: 20px;\r\n        color: #666;\r\n        flex-shrink: 0;\r\n    }\r\n\r\n    #bwdetailsdialog[data-tab=\"refusalground\"] .columnnames span:nth-of-type(6),\r\n    #bwdetailsdialog[data-tab=\"refusalground\"] .termrow .page {\r\n        width: 80px;\r\n        margin-left: 20px;\r\n        color: #666;\r\n        flex-shrink: 0;\r\n    }\r\n\r\n    #bwdetailsdialog .windowbody {\r\n        height: 400px;\r\n        overflow-y: auto;\r\n        padding: 0;\r\n        align-items: normal;\r\n        gap: 0;\r\n    }\r\n\r\n    #bwdetailsdialog .termrow {\r\n        align-items: center;\r\n        display: flex;\r\n        font-size: 12px;\r\n        padding: 8px 0 8px 0; /* Gelijke padding als .columnnames */\r\n        border-bottom: 1px solid #eee;\r\n    }\r\n\r\n    #bwdetailsdialog .termrow:nth-of-type(2n) {\r\n        background: rgba(0,0,0,.05);\r\n    }\r\n\r\n    #bwdetailsdialog .dialog-window {\r\n        width: calc(100vw - 120px); \r\n        height: calc(100vh - 120px); \r\n        max-width: 1200px; \r\n        max-height: 600px;\r\n    }\r\n\r\n    #bwdetailsdialog .search-clear-btn {\r\n        margin-left: -36px; \r\n        z-index: 5;\r\n    }\r\n\r\n    #bwdetailsdialog .close-btn {\r\n        margin-left: auto;\r\n    }\r\n\r\n    #bwdetailsdialog .close-btn .icon {\r\n        width: 36px; \r\n        height: 36px;\r\n    }\r\n\r\n    /* Tabs header */\r\n    #bwdetailsdialog .tabs-header {\r\n        background: transparent; \r\n        padding-bottom: 10px;\r\n    }\r\n\r\n    /* Pagination styles */\r\n    #bwdetailsdialog .pagination-container {\r\n        display: flex; \r\n        justify-content: center; \r\n        padding: 10px 16px; \r\n        background: #f8f9fa; \r\n        border-top: 1px solid #dee2e6;\r\n    }\r\n\r\n    #bwdetailsdialog .pagination-controls {\r\n        display: flex; \r\n        align-items: center; \r\n        margin-right: 180px;\r\n        color: #666;\r\n    }\r\n\r\n    #bwdetailsdialog .pagination-btn {\r\n        width: 32px; \r\n        height: 32px; \r\n        border-radius: 16px;\r\n    }\r\n\r\n    #bwdetailsdialog .pagination-btn .icon {\r\n        width: 16px; \r\n        height: 16px;\r\n        color: #475F7B;\r\n        cursor: pointer;\r\n    }\r\n\r\n    #bwdetailsdialog .page-display {\r\n        color: #666; \r\n        cursor: pointer; \r\n        font-size: 12px; \r\n        margin: 0 8px;\r\n        cursor: pointer;\r\n    }\r\n\r\n    #bwdetailsdialog .page-input {\r\n        width: 60px; \r\n        height: 24px; \r\n        font-size: 12px; \r\n        margin: 0 8px; \r\n        text-align: center; \r\n        border: 1px solid #ccc; \r\n        border-radius: 4px;\r\n    }\r\n\r\n    #bwdetailsdialog .page-size-container {\r\n        margin-right: 16px;\r\n    }\r\n\r\n    #bwdetailsdialog .page-size-select {\r\n        font-size: 12px; \r\n        height: 24px; \r\n        border: 1px solid #ccc; \r\n        border-radius: 4px; \r\n        margin-right: 5px;\r\n        cursor: pointer;\r\n    }\r\n\r\n    #bwdetailsdialog .items-count {\r\n        color: #666; \r\n        font-size: 12px; \r\n    }\r\n</style>\r\n\r\n");
            __builder.OpenElement(1, "div");
            __builder.AddAttribute(2, "id", "bwdetailsdialog");
            // Feeds the CSS layout selectors. Changing a tab key means changing the matching
            // [data-tab] rules as well.
            __builder.AddAttribute(3, "data-tab", ActiveTab);
            // The dialog is always present in the DOM, and only this class and the display style
            // below depend on IsVisible. The tree, including the search input, therefore stays
            // built while hidden.
            __builder.AddAttribute(4, "class", "k-dialog-wrapper " + (ViewModel.BwListingChangesDetailsDialogVm != null && ViewModel.BwListingChangesDetailsDialogVm.IsVisible ? "popupvisible" : ""));
            __builder.AddAttribute(5, "style", "display: " + (ViewModel.BwListingChangesDetailsDialogVm != null && ViewModel.BwListingChangesDetailsDialogVm.IsVisible ? "block" : "none") + ";");
            __builder.AddMarkupContent(6, "<div class=\"k-overlay\"></div>\r\n    ");
            __builder.OpenElement(7, "div");
            __builder.AddAttribute(8, "class", "k-window k-centered dialog-window");
            __builder.OpenElement(9, "div");
            __builder.AddAttribute(10, "class", "windowheader");
            __builder.OpenElement(11, "div");
            __builder.AddAttribute(12, "class", "title");
            __builder.AddMarkupContent(13, "\r\n                Wijzigingen details ");
            __builder.OpenElement(14, "span");
            __builder.AddAttribute(15, "class", "count");
            __builder.AddContent(16, "(");
            // Number of selected changes from the view model, or 0 when there is no dialog view
            // model. The same count is repeated on the Apply button.
            __builder.AddContent(17, ViewModel?.BwListingChangesDetailsDialogVm?.GetSelectedCount() ?? 0);
            __builder.AddContent(18, ")");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(19, "\r\n\r\n            ");
            __builder.OpenElement(20, "div");
            __builder.AddAttribute(21, "class", "search");
            __builder.OpenElement(22, "input");
            __builder.AddAttribute(23, "type", "text");
            __builder.AddAttribute(24, "placeholder", "Zoeken...");
            // Two handlers update SearchText: oninput calls OnSearchInput, which also resets
            // paging and recounts, and the onchange binder writes the value again when the field
            // is committed.
            __builder.AddAttribute(25, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, new Action<ChangeEventArgs>(OnSearchInput)));
            __builder.AddAttribute(26, "value", BindConverter.FormatValue(SearchText));
            __builder.AddAttribute(27, "onchange", EventCallback.Factory.CreateBinder(this, __value => SearchText = __value, SearchText));
            // Tells the renderer that the preceding event updates the element's value attribute,
            // so it reconciles the browser's current text with SearchText instead of overwriting
            // what the user typed.
            __builder.SetUpdatesAttributeName("value");
            __builder.CloseElement();
            // The clear button appears only once the search holds non-whitespace text; a search of
            // only spaces still filters but shows no clear button.
            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                __builder.OpenElement(28, "button");
                __builder.AddAttribute(29, "class", "iconbutton icongrey search-clear-btn");
                __builder.AddAttribute(30, "title", "Wissen");
                __builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ClearSearch));
                __builder.AddMarkupContent(32, "<svg class=\"icon\"><use xlink:href=\"#icon-clear\"></use></svg>");
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(33, "\r\n\r\n            ");
            __builder.OpenElement(34, "div");
            __builder.AddAttribute(35, "class", "close");
            __builder.OpenElement(36, "button");
            __builder.AddAttribute(37, "class", "iconbutton btnwindowclose close-btn");
            __builder.AddAttribute(38, "title", "Sluiten");
            // Header close button. It runs the same CloseDialog as the footer Cancel button.
            __builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CloseDialog));
            __builder.AddMarkupContent(40, "<svg class=\"icon\"><use xlink:href=\"#icon-windowclose\"></use></svg>");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(41, "\r\n\r\n        <div class=\"hl\"></div>\r\n\r\n        ");
            __builder.OpenElement(42, "div");
            __builder.AddAttribute(43, "class", "windowheader tabsheader tabs-header");
            __builder.OpenElement(44, "div");
            __builder.AddAttribute(45, "class", "tabs");
            __builder.OpenElement(46, "div");
            // Each tab gets the "active" class when its key equals ActiveTab. Clicking a tab runs
            // SetActiveTab with that tab's key.
            __builder.AddAttribute(47, "class", "tab " + (ActiveTab == "whitelist" ? "active" : ""));
            __builder.AddAttribute(48, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => SetActiveTab("whitelist")));
            __builder.AddMarkupContent(49, "\r\n                    Overal aflakken (");
            // Each tab's count is requested with the current SearchText, so all three counts
            // reflect the filter at once, not just the active tab's.
            __builder.AddContent(50, ViewModel?.BwListingChangesDetailsDialogVm?.GetCurrentTotalCount("whitelist", SearchText) ?? 0);
            __builder.AddMarkupContent(51, ")\r\n                ");
            __builder.CloseElement();
            __builder.AddMarkupContent(52, "\r\n                ");
            __builder.OpenElement(53, "div");
            __builder.AddAttribute(54, "class", "tab " + (ActiveTab == "blacklist" ? "active" : ""));
            __builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => SetActiveTab("blacklist")));
            __builder.AddMarkupContent(56, "\r\n                    Overal openbaar (");
            __builder.AddContent(57, ViewModel?.BwListingChangesDetailsDialogVm?.GetCurrentTotalCount("blacklist", SearchText) ?? 0);
            __builder.AddMarkupContent(58, ")\r\n                ");
            __builder.CloseElement();
            __builder.AddMarkupContent(59, "\r\n                ");
            __builder.OpenElement(60, "div");
            __builder.AddAttribute(61, "class", "tab " + (ActiveTab == "refusalground" ? "active" : ""));
            __builder.AddAttribute(62, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => SetActiveTab("refusalground")));
            // Only this tab label is localised; the other two are fixed text.
            __builder.AddContent(63, L["BwListingChangesDetails_Tab_RefusalGround"]);
            __builder.AddContent(64, " (");
            __builder.AddContent(65, ViewModel?.BwListingChangesDetailsDialogVm?.GetCurrentTotalCount("refusalground", SearchText) ?? 0);
            __builder.AddMarkupContent(66, ")\r\n                ");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(67, "\r\n\r\n        ");
            __builder.OpenElement(68, "div");
            __builder.AddAttribute(69, "class", "columnnames");
            // Column header row, built per tab. The span order here must match the cell order in
            // the body rows below and the CSS nth-of-type rules.
            if (ActiveTab == "blacklist")
            {
                __builder.OpenElement(70, "span");
                __builder.AddAttribute(71, "class", "select");
                // Clicking the select span asks whether every change in the filtered set is
                // already selected and toggles to the opposite. For example, with 3 of 5 selected
                // it returns false, so ToggleAllBlacklist(true) selects all 5; a second click
                // finds all selected and clears them.
                __builder.AddAttribute(72, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () =>
                {
                    var allSelected = ViewModel?.BwListingChangesDetailsDialogVm?.IsAllBlacklistSelected(SearchText) ?? false;
                    ToggleAllBlacklist(!allSelected);
                }));
                __builder.OpenElement(73, "input");
                __builder.AddAttribute(74, "type", "checkbox");
                // For checkbox inputs Blazor delivers ChangeEventArgs.Value as a bool, which this
                // cast relies on.
                __builder.AddAttribute(75, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ToggleAllBlacklist((bool)e.Value)));
                // Recomputed on each render, so the box shows checked only while the whole
                // filtered blacklist set is selected.
                __builder.AddAttribute(76, "checked", ViewModel?.BwListingChangesDetailsDialogVm?.IsAllBlacklistSelected(SearchText) ?? false);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(77, "\r\n                ");
                __builder.AddMarkupContent(78, "<span>Term</span>\r\n                ");
                __builder.AddMarkupContent(79, "<span>Document</span>\r\n                ");
                __builder.AddMarkupContent(80, "<span>Pagina</span>");
            }
            else if (ActiveTab == "refusalground")
            {
                __builder.OpenElement(81, "span");
                __builder.AddAttribute(82, "class", "select");
                __builder.AddAttribute(83, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () =>
                {
                    // Same opposite-of-current toggle as the blacklist header, applied to
                    // refusal-ground changes under the current filter.
                    var allSelected = ViewModel?.BwListingChangesDetailsDialogVm?.IsAllRefusalGroundSelected(SearchText) ?? false;
                    ToggleAllRefusalGround(!allSelected);
                }));
                __builder.OpenElement(84, "input");
                __builder.AddAttribute(85, "type", "checkbox");
                __builder.AddAttribute(86, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ToggleAllRefusalGround((bool)e.Value)));
                __builder.AddAttribute(87, "checked", ViewModel?.BwListingChangesDetailsDialogVm?.IsAllRefusalGroundSelected(SearchText) ?? false);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(88, "\r\n                ");
                __builder.AddMarkupContent(89, "<span>Term</span>\r\n                ");
                __builder.OpenElement(90, "span");
                // The refusal-ground tab adds two localised headers for the existing and new
                // values. These become the third and fourth spans, matching the
                // existing-description and new-description cells.
                __builder.AddContent(91, L["BwListingChangesDetails_Column_Existing"]);
                __builder.CloseElement();
                __builder.AddMarkupContent(92, "\r\n                ");
                __builder.OpenElement(93, "span");
                __builder.AddContent(94, L["BwListingChangesDetails_Column_New"]);
                __builder.CloseElement();
                __builder.AddMarkupContent(95, "\r\n                ");
                __builder.AddMarkupContent(96, "<span>Document</span>\r\n                ");
                __builder.AddMarkupContent(97, "<span>Pagina</span>");
            }
            else
            {
                __builder.OpenElement(98, "span");
                __builder.AddAttribute(99, "class", "select");
                __builder.AddAttribute(100, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () =>
                {
                    // Whitelist variant of the select-all toggle. This branch also handles any
                    // ActiveTab that is not one of the other two keys.
                    var allSelected = ViewModel?.BwListingChangesDetailsDialogVm?.IsAllWhitelistSelected(SearchText) ?? false;
                    ToggleAllWhitelist(!allSelected);
                }));
                __builder.OpenElement(101, "input");
                __builder.AddAttribute(102, "type", "checkbox");
                __builder.AddAttribute(103, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ToggleAllWhitelist((bool)e.Value)));
                __builder.AddAttribute(104, "checked", ViewModel?.BwListingChangesDetailsDialogVm?.IsAllWhitelistSelected(SearchText) ?? false);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(105, "\r\n                ");
                __builder.AddMarkupContent(106, "<span>Term</span>\r\n                ");
                __builder.AddMarkupContent(107, "<span>Weigeringsgrond</span>\r\n                ");
                __builder.AddMarkupContent(108, "<span>Document</span>\r\n                ");
                __builder.AddMarkupContent(109, "<span>Pagina</span>");
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(110, "\r\n\r\n        ");
            __builder.OpenElement(111, "div");
            __builder.AddAttribute(112, "class", "windowbody");
            // The body lists only the current page of the active tab's changes under the current
            // filter, as returned by the view model. With no dialog view model it iterates an
            // empty sequence and renders no rows.
            if (ActiveTab == "blacklist")
            {
                // Each foreach iteration has its own change variable, so every row's checkbox
                // lambda captures and updates its own item.
                foreach (var change in ViewModel?.BwListingChangesDetailsDialogVm?.GetPaginatedBlacklistChanges(SearchText) ?? Enumerable.Empty<ViewModels.Dialogs.BwListingChange>())
                {
                    __builder.OpenElement(113, "div");
                    __builder.AddAttribute(114, "class", "termrow");
                    __builder.OpenElement(115, "div");
                    __builder.AddAttribute(116, "class", "checkbox");
                    __builder.OpenElement(117, "input");
                    __builder.AddAttribute(118, "type", "checkbox");
                    // The checkbox state comes from the item itself, so a select-all toggle in the
                    // view model shows up here on the next render.
                    __builder.AddAttribute(119, "checked", change.IsSelected);
                    __builder.AddAttribute(120, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnCheckboxChanged(change, (bool)e.Value)));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(121, "\r\n                        ");
                    __builder.OpenElement(122, "div");
                    __builder.AddAttribute(123, "class", "term");
                    __builder.AddContent(124, change.Term);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(125, "\r\n                        ");
                    __builder.OpenElement(126, "div");
                    __builder.AddAttribute(127, "class", "document");
                    __builder.AddContent(128, change.DocumentName);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(129, "\r\n                        ");
                    __builder.OpenElement(130, "div");
                    __builder.AddAttribute(131, "class", "page");
                    // This is the change's own page number from the source document, not the
                    // dialog's paging position.
                    __builder.AddContent(132, change.PageNumber);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
            }
            else if (ActiveTab == "refusalground")
            {
                foreach (var change in ViewModel?.BwListingChangesDetailsDialogVm?.GetPaginatedRefusalGroundChanges(SearchText) ?? Enumerable.Empty<ViewModels.Dialogs.BwListingChange>())
                {
                    __builder.OpenElement(133, "div");
                    __builder.AddAttribute(134, "class", "termrow");
                    __builder.OpenElement(135, "div");
                    __builder.AddAttribute(136, "class", "checkbox");
                    __builder.OpenElement(137, "input");
                    __builder.AddAttribute(138, "type", "checkbox");
                    __builder.AddAttribute(139, "checked", change.IsSelected);
                    __builder.AddAttribute(140, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnCheckboxChanged(change, (bool)e.Value)));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(141, "\r\n                        ");
                    __builder.OpenElement(142, "div");
                    __builder.AddAttribute(143, "class", "term");
                    __builder.AddContent(144, change.Term);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(145, "\r\n                        ");
                    __builder.OpenElement(146, "div");
                    __builder.AddAttribute(147, "class", "existing-description");
                    // Refusal-ground rows show the existing and the new value side by side, in the
                    // same order as the two localised headers.
                    __builder.AddContent(148, change.ExistingDescriptionValue);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(149, "\r\n                        ");
                    __builder.OpenElement(150, "div");
                    __builder.AddAttribute(151, "class", "new-description");
                    __builder.AddContent(152, change.NewDescriptionValue);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(153, "\r\n                        ");
                    __builder.OpenElement(154, "div");
                    __builder.AddAttribute(155, "class", "document");
                    __builder.AddContent(156, change.DocumentName);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(157, "\r\n                        ");
                    __builder.OpenElement(158, "div");
                    __builder.AddAttribute(159, "class", "page");
                    __builder.AddContent(160, change.PageNumber);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
            }
            else
            {
                // Fallback branch: whitelist rows, also rendered for any unrecognised ActiveTab.
                foreach (var change in ViewModel?.BwListingChangesDetailsDialogVm?.GetPaginatedWhitelistChanges(SearchText) ?? Enumerable.Empty<ViewModels.Dialogs.BwListingChange>())
                {
                    __builder.OpenElement(161, "div");
                    __builder.AddAttribute(162, "class", "termrow");
                    __builder.OpenElement(163, "div");
                    __builder.AddAttribute(164, "class", "checkbox");
                    __builder.OpenElement(165, "input");
                    __builder.AddAttribute(166, "type", "checkbox");
                    __builder.AddAttribute(167, "checked", change.IsSelected);
                    __builder.AddAttribute(168, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnCheckboxChanged(change, (bool)e.Value)));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(169, "\r\n                        ");
                    __builder.OpenElement(170, "div");
                    __builder.AddAttribute(171, "class", "term");
                    __builder.AddContent(172, change.Term);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(173, "\r\n                        ");
                    __builder.OpenElement(174, "div");
                    __builder.AddAttribute(175, "class", "description");
                    // Whitelist rows add a description column between term and document, the
                    // fourth of five cells counting the checkbox.
                    __builder.AddContent(176, change.DescriptionValue);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(177, "\r\n                        ");
                    __builder.OpenElement(178, "div");
                    __builder.AddAttribute(179, "class", "document");
                    __builder.AddContent(180, change.DocumentName);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(181, "\r\n                        ");
                    __builder.OpenElement(182, "div");
                    __builder.AddAttribute(183, "class", "page");
                    __builder.AddContent(184, change.PageNumber);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(185, "\r\n\r\n        <div class=\"hl\"></div>\r\n        ");
            __builder.OpenElement(186, "div");
            __builder.AddAttribute(187, "class", "windowfooter");
            // Paging controls appear only when a dialog view model exists. The Cancel and Apply
            // buttons after this block are rendered either way.
            if (ViewModel?.BwListingChangesDetailsDialogVm != null)
            {
                __builder.OpenElement(188, "div");
                __builder.AddAttribute(189, "class", "pagination-controls");
                __builder.OpenElement(190, "button");
                __builder.AddAttribute(191, "class", "iconbutton pagination-btn");
                // GoToPage takes a one-based page number, while PageNumber is read as zero-based:
                // page 1 here is PageNumber 0, which is also when this button and the previous
                // button are disabled.
                __builder.AddAttribute(192, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => GoToPage(1)));
                __builder.AddAttribute(193, "disabled", ViewModel.BwListingChangesDetailsDialogVm.PageNumber == 0);
                __builder.AddAttribute(194, "title", "Eerste Pagina");
                __builder.AddMarkupContent(195, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowdoubleleft\"></use></svg>");
                __builder.CloseElement();
                __builder.AddMarkupContent(196, "\r\n                    ");
                __builder.OpenElement(197, "button");
                __builder.AddAttribute(198, "class", "iconbutton pagination-btn");
                __builder.AddAttribute(199, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, PreviousPage));
                __builder.AddAttribute(200, "disabled", ViewModel.BwListingChangesDetailsDialogVm.PageNumber == 0);
                __builder.AddAttribute(201, "title", "Vorige Pagina");
                __builder.AddMarkupContent(202, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowleft\"></use></svg>");
                __builder.CloseElement();
                // Shows either a clickable page label or, after EnablePageEdit, a number input for
                // jumping to a page. IsEditingPage on the view model decides which.
                if (!ViewModel.BwListingChangesDetailsDialogVm.IsEditingPage)
                {
                    __builder.OpenElement(203, "div");
                    __builder.AddAttribute(204, "class", "page-display");
                    __builder.AddAttribute(205, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, EnablePageEdit));
                    __builder.AddMarkupContent(206, "\r\n                            Pagina ");
                    // Both values are shown plus one: PageNumber is zero-based and TotalPages is
                    // read as the zero-based index of the last page. For example, PageNumber 0
                    // with TotalPages 2 shows "Pagina 1/3", and Next becomes disabled once
                    // PageNumber reaches 2.
                    __builder.AddContent(207, ViewModel.BwListingChangesDetailsDialogVm.PageNumber + 1);
                    __builder.AddContent(208, "/");
                    __builder.AddContent(209, ViewModel.BwListingChangesDetailsDialogVm.TotalPages + 1);
                    __builder.CloseElement();
                }
                else
                {
                    __builder.OpenElement(210, "input");
                    __builder.AddAttribute(211, "type", "number");
                    __builder.AddAttribute(212, "min", "1");
                    // The browser's min/max limits match the one-based label, 1 to TotalPages + 1.
                    // This component applies no clamping of its own to what is typed.
                    __builder.AddAttribute(213, "max", ViewModel.BwListingChangesDetailsDialogVm.TotalPages + 1);
                    __builder.AddAttribute(214, "class", "page-input");
                    __builder.AddAttribute(215, "onkeydown", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(this, HandlePageInputKeyDown));
                    // Leaving the field commits the typed page, the same as pressing Enter.
                    __builder.AddAttribute(216, "onblur", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(this, SubmitPageEdit));
                    __builder.AddAttribute(217, "value", BindConverter.FormatValue(ViewModel.BwListingChangesDetailsDialogVm.InputPage, CultureInfo.InvariantCulture));
                    // The binder writes InputPage on every keystroke using the invariant culture,
                    // so by the time Enter or blur triggers SubmitPageEdit the view model already
                    // holds the latest text.
                    __builder.AddAttribute(218, "oninput", EventCallback.Factory.CreateBinder(this, __value => ViewModel.BwListingChangesDetailsDialogVm.InputPage = __value, ViewModel.BwListingChangesDetailsDialogVm.InputPage, CultureInfo.InvariantCulture));
                    __builder.SetUpdatesAttributeName("value");
                    __builder.CloseElement();
                }
                __builder.OpenElement(219, "button");
                __builder.AddAttribute(220, "class", "iconbutton pagination-btn");
                __builder.AddAttribute(221, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, NextPage));
                // Next and Last are disabled when PageNumber equals TotalPages, which is the last
                // zero-based page.
                __builder.AddAttribute(222, "disabled", ViewModel.BwListingChangesDetailsDialogVm.PageNumber == ViewModel.BwListingChangesDetailsDialogVm.TotalPages);
                __builder.AddAttribute(223, "title", "Volgende Pagina");
                __builder.AddMarkupContent(224, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowright\"></use></svg>");
                __builder.CloseElement();
                __builder.AddMarkupContent(225, "\r\n                    ");
                __builder.OpenElement(226, "button");
                __builder.AddAttribute(227, "class", "iconbutton pagination-btn");
                // Passes the one-based number of the last page. For example, TotalPages 2 gives
                // GoToPage(3).
                __builder.AddAttribute(228, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => GoToPage(ViewModel.BwListingChangesDetailsDialogVm.TotalPages + 1)));
                __builder.AddAttribute(229, "disabled", ViewModel.BwListingChangesDetailsDialogVm.PageNumber == ViewModel.BwListingChangesDetailsDialogVm.TotalPages);
                __builder.AddAttribute(230, "title", "Laatste Pagina");
                __builder.AddMarkupContent(231, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowdoubleright\"></use></svg>");
                __builder.CloseElement();
                __builder.AddMarkupContent(232, "\r\n\r\n                    \r\n                    ");
                __builder.OpenElement(233, "div");
                __builder.AddAttribute(234, "class", "page-size-container");
                __builder.OpenElement(235, "select");
                __builder.AddAttribute(236, "class", "page-size-select");
                __builder.AddAttribute(237, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnPageSizeChanged));
                // One option per entry in PageSizes. The entry equal to the current PageSize is
                // marked selected, so the drop-down follows the view model after a re-render.
                foreach (int pageSize in ViewModel.BwListingChangesDetailsDialogVm.PageSizes)
                {
                    __builder.OpenElement(238, "option");
                    __builder.AddAttribute(239, "value", pageSize);
                    __builder.AddAttribute(240, "selected", pageSize == ViewModel.BwListingChangesDetailsDialogVm.PageSize);
                    __builder.AddContent(241, pageSize);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.AddMarkupContent(242, "\r\n                        ");
                __builder.AddMarkupContent(243, "<span>per pagina</span>");
                __builder.CloseElement();
                __builder.AddMarkupContent(244, "\r\n                    ");
                __builder.OpenElement(245, "div");
                __builder.AddAttribute(246, "class", "items-count");
                // Result count for the active tab only, under the current filter, so it agrees
                // with the count shown on that tab.
                __builder.AddContent(247, ViewModel?.BwListingChangesDetailsDialogVm?.GetCurrentTotalCount(ActiveTab, SearchText) ?? 0);
                __builder.AddMarkupContent(248, " Resultaten\r\n                    ");
                __builder.CloseElement();
                __builder.CloseElement();
            }
            // Cancel only hides the dialog, and selections made on the change objects are not
            // reverted.
            __builder.OpenElement(249, "button");
            __builder.AddAttribute(250, "class", "btn btnsecondary");
            __builder.AddAttribute(251, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CloseDialog));
            __builder.AddContent(252, L["Button_Cancel"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(253, "\r\n            ");
            __builder.OpenElement(254, "button");
            __builder.AddAttribute(255, "class", "btn btnprimary");
            __builder.AddAttribute(256, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ApplySelectedChanges));
            __builder.AddMarkupContent(257, "\r\n                Doorvoeren (");
            // The Apply label repeats the selected count from the title so the user sees how many
            // changes will be passed to the apply step.
            __builder.AddContent(258, ViewModel?.BwListingChangesDetailsDialogVm?.GetSelectedCount() ?? 0);
            __builder.AddMarkupContent(259, ")\r\n            ");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }

        /// <summary>
        /// Forwards a one-based page number to the view model, which owns the paging position. This
        /// handler is used by both the First and Last buttons.
        /// </summary>
        private void GoToPage(int page)
        {
            ViewModel?.BwListingChangesDetailsDialogVm?.GoToPage(page);
            StateHasChanged();
        }

        /// <summary>
        /// Moves back one page in the view model. The button that calls this is disabled on the
        /// first page, so normally it is only reached when there is a page before.
        /// </summary>
        private void PreviousPage()
        {
            ViewModel?.BwListingChangesDetailsDialogVm?.PreviousPage();
            StateHasChanged();
        }

        /// <summary>
        /// Moves forward one page in the view model. The button that calls this is disabled on the
        /// last page.
        /// </summary>
        private void NextPage()
        {
            ViewModel?.BwListingChangesDetailsDialogVm?.NextPage();
            StateHasChanged();
        }

        /// <summary>
        /// Switches the view model into page-editing mode, which makes the next render show the
        /// number input in place of the page label.
        /// </summary>
        private void EnablePageEdit()
        {
            ViewModel?.BwListingChangesDetailsDialogVm?.EnablePageEdit();
            StateHasChanged();
        }

        /// <summary>
        /// Enter commits the typed page and Escape abandons the edit. Every other key is left alone
        /// here, because the input's own binder already stores each keystroke.
        /// </summary>
        private void HandlePageInputKeyDown(KeyboardEventArgs e)
        {
            if (e.Key == "Enter")
            {
                SubmitPageEdit();
            }
            else if (e.Key == "Escape")
            {
                ViewModel?.BwListingChangesDetailsDialogVm?.CancelPageEdit();
                StateHasChanged();
            }
        }

        /// <summary>
        /// Called from both the Enter key and the input's blur event, and commits whatever
        /// InputPage currently holds.
        /// </summary>
        private void SubmitPageEdit()
        {
            ViewModel?.BwListingChangesDetailsDialogVm?.SubmitPageEdit();
            StateHasChanged();
        }

        /// <summary>
        /// Option values are integers rendered from PageSizes, so parsing normally succeeds. If it
        /// fails, the page size stays unchanged and no re-render is requested here.
        /// </summary>
        private void OnPageSizeChanged(ChangeEventArgs e)
        {
            if (int.TryParse(e.Value?.ToString(), out int newPageSize))
            {
                ViewModel?.BwListingChangesDetailsDialogVm?.ChangePageSize(newPageSize);
                StateHasChanged();
            }
        }
    }
}
