/*
 * Renders the zone-selection side panel as a hand-built Blazor render tree. Each render emits a
 * style block, then one of two layouts: a wide menu with action items followed by a content-search
 * or zones-on-page section, or a narrow icon column with popup sub-actions. Everything shown is
 * read from ViewModel and its ImageViewerViewModel. Clicks are forwarded to their methods, and
 * grid selection comes back through OnSelect and OnSelectSearchResult. Sequence numbers are fixed
 * literals tied to source positions, with reserved ranges for icon choices, so the renderer can
 * diff one render against the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using CECommon;
using CyteNix.Data;
using CyteNix.Data.ZoneSelection;
using CyteNix.Data.ZoneSelection.ImageViewerViewModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Telerik.Blazor;
using Telerik.Blazor.Components;

namespace CyteNix.Pages.ZoneSelection.Components;

/// <summary>
/// Panel component whose whole markup is emitted by BuildRenderTree on each render;
/// IsActionsListExpanded is the only state it keeps itself.
/// </summary>
[Authorize]
public class ActionsContainer : ActionsContainerModel
{
    /// <summary>
    /// Localizer for titles, tool tips and group headers; each use reads .Value, so a missing key
    /// yields the key text itself rather than throwing.
    /// </summary>
    [Inject] private IStringLocalizer<ZoneSelectionBatch> L { get; set; }



    /// <summary>
    /// Whether the action items are listed under the header in the wide menu; it starts shown, is
    /// changed only by the header button, and has no effect on the narrow menu.
    /// </summary>
    internal bool IsActionsListExpanded { get; set; } = true;

    /// <summary>
    /// Bound to both header buttons; the EventCallback re-renders this component afterwards, which
    /// swaps the expand-less and expand-more button and shows or hides the action list.
    /// </summary>
    internal void ToggleActionsListCollapse()
    {
        IsActionsListExpanded = !IsActionsListExpanded;
    }

    /// <summary>
    /// Grid selection callback for search results; the grid is single-select, so the first item is
    /// the choice, and an empty selection sets SelectedSearchResult to null.
    /// </summary>
    protected void OnSelectSearchResult(IEnumerable<ContentSearchResult> results)
    {
        ViewModel.SelectedSearchResult = results.FirstOrDefault();
    }

    /// <summary>
    /// Grid selection callback for zones: it rebuilds the selection from scratch rather than
    /// applying a delta, so zonesList must hold the full new selection.
    /// </summary>
    protected void OnSelect(IEnumerable<SelectionZoneZ> zonesList)
    {
        // Reset each zone first so zones dropped from the grid selection lose their flags;
        // IsActive is cleared here for every zone and not set again below, so no zone stays active
        // after a grid selection change.
        foreach (var zone in ViewModel.ImageViewerViewModel.Zones)
        {
            zone.IsSelected = false;
            zone.IsActive = false;
        }

        // Only IsSelected is set for the chosen zones.
        foreach (var zone in zonesList)
        {
            zone.IsSelected = true;
        }

        // Keep the list bound as the grid's SelectedItems in step with the flags, replacing its
        // contents in place rather than assigning a new list.
        ViewModel.ImageViewerViewModel.SelectedZonesGrid.Clear();
        ViewModel.ImageViewerViewModel.SelectedZonesGrid.AddRange(zonesList);
        // RefreshActions runs only once SelectedZonesGrid holds the new selection; then the zones
        // view and the zoom-to-selected region are both notified.
        ViewModel.ImageViewerViewModel.RefreshActions();
        ViewModel.StateHasChanged(ViewRegions.Zones);
        ViewModel.StateHasChanged(ViewRegions.ZoomToSelectedField);
    }

    /// <summary>
    /// Known action icon ids; an icon's index here is added to a base sequence number in
    /// AddActionIcon, so the order is part of the render-tree layout. The nine entries fill 25 to
    /// 33 in the wide menu and 208 to 216 in the narrow one; a tenth would collide with the
    /// literals 34 and 217, and reordering changes which sequence each icon gets.
    /// </summary>
    private static readonly string[] ActionIcons =
    {
        "icon-actionsetdisplayvalue",
        "icon-actionwhitelist",
        "icon-actionblacklist",
        "icon-actionextrapolate",
        "icon-actiondeletezonesbyvalue",
        "icon-actionconfirm",
        "icon-actionclearallzones",
        "icon-actionclearunconf",
        "icon-actionundo"
    };

    /// <summary>
    /// Stylesheet emitted at the top of each render; it covers the action menu and popups, search
    /// result icons and the zone grid, including the color classes r, b, o and oe and the s, sr and
    /// sr-selected classes produced by GetZoneCellClass and RenderSearchResultCell.
    /// </summary>
    private const string Styles = @"<style>
    .iconaction {
        display: inline-block;
        width: 20px;
        height: 20px;
        stroke-width: 0;
        stroke: currentColor;
        fill: currentColor;
    }

    .actionitem {
        position: relative;
        overflow: visible;
        display: flex;
        flex-direction: row;
        padding-left: 16px;
        padding-top: 8px;
        padding-bottom: 8px;
        align-items: flex-start;
        font-size: 15px;
        width: 100%;
        margin-left: 0px;
    }

        .actionitem:hover {
            background-color: var(--color-strongtransparent);
        }

        .actionitem.expanded {
            background: var(--color-bluedark) !important;
            color: white;
        }

    .actionitemtext {
        color: var(--color-strong);
        font-size: 14px;
        margin-left: 8px;
    }

        .actionitemtext.expanded {
            color: white;
        }

    .actionsubitems {
        display: flex;
        flex-direction: column;
        padding-left: 16px;
        padding-top: 4px;
        padding-bottom: 4px;
        align-items: flex-start;
        font-size: 12px;
        color: white;
        background: var(--color-bluedark);
        width: 100%;
    }

    .actionsubitem {
        padding: 6px 4px 6px 4px;
        padding-left: 32px;
        width: calc(100% - 5px);
    }

        .actionsubitem:hover, .actionsubitempopup:hover {
            background-color: #83AAF2;
        }

    .actionsubitemspopup {
        display: flex;
        flex-direction: column;
        padding: 8px;
        align-items: stretch;
        font-size: 12px;
        color: white;
        background: var(--color-bluedark);
        border-radius: 6px 0px 6px 6px;
        /* Position the tooltip */
        position: absolute;
        z-index: 11;
        top: 0px;
        right: 100%;
        width: max-content;
    }

    .actionssubitemspopup.expanded {
        visibility: visible;
    }

    .actionsubitempopup {
        padding: 6px 8px 4px 8px;
        display: inline-flex;
    }

    .actionitemtextpopup {
        color: white;
        font-size: 14px;
        margin-left: 8px;
        margin-bottom: 10px;
        align-self: flex-start;
    }

    .contentsearchicon {
        width: 32px;
        height: 32px;
        margin-top: -2px;
        margin-right: -5px;
        color: var(--color-reddark);
    }

        .contentsearchicon.green {
            color: var(--color-greendark);
        }

    table {
        border-collapse: collapse;
    }

    div.s {
        background-color: transparent;
        padding: 8px 12px 8px 12px;
    }

    tr.sr {
        background-color: transparent;
        padding: 8px 12px 8px 12px;
    }

    /*hide grid selection color*/
    .k-grid td.k-state-selected, .k-grid tr.k-state-selected > td {
        background-color: #E8ECF0;
    }

    /*Move padding from td to divs to get full background*/
    .zonesview.k-grid td {
        padding: 0px;
    }

    div.sr-selected {
        background-color: var(--color-greylighttransparent);
        padding: 8px 12px 8px 12px;
        min-height: 36px;
    }

    tr.sr-selected {
        background-color: var(--color-greylighttransparent);
    }

    div.r {
        color: var(--color-reddark);
    }

    div.b {
        color: var(--color-bluedark);
    }

    div.o {
        color: var(--color-orangedark);
    }

    div.oe {
        color: var(--color-orangedark);
        opacity: 0.3;
    }

    div.sr {
        text-decoration: underline;
        text-decoration-color: var(--color-orangedark);
    }

    .actiondivwidth {
        width: 100%;
        display: flex;
        margin: 0px;
        padding: 12px 14px;
    }

    .gridmain {
        height: 100%;
        overflow: auto;
    }

    .k-grid tr.k-alt {
        background: transparent;
    }

    /*https://feedback.telerik.com/blazor/1476226-pressing-down-arrow-at-the-end-of-a-grid-with-pageable-false-and-navigable-true-throws-a-nullreferenceexception*/
    .no-pager .k-pager-wrap {
        display: none;
    }

    /* if you add the no-group-header Class to the grid, the following rule
    will hide the group header so the user cannot change grouping on their own */
        .no-group-header .k-grouping-header {
        display: none;
    }

    .k-group-cell {
        width: 1px;
    }

    .k-grouping-row td, tbody .k-group-cell {
        background-color: #F6F6F6;
    }

    .zonesview {
        margin-left: -33px;
    }

        .actiondivwidth .iconbutton span {
            margin: 0 6px !important;
        }

    .zonesview.k-grid tr {
        height: auto !important;
        padding: 0;
    }

    .zonesview.k-grid .k-grouping-row td {
        padding: 8px;
    }

    .zonesview.k-grid .k-master-row {
        font-size: 12px;
    }

        .zonesview.k-grid .k-master-row .g {
            min-height: 0 !important;
            padding: 8px !important;
        }

        .zonesview.k-grid .k-master-row:hover {
            cursor: pointer;
        }

        .zonesview.k-grid .k-master-row,
        .zonesview.k-grid .k-master-row:hover,
        .zonesview.k-grid .k-master-row.k-state-selected,
        .zonesview.k-grid .k-master-row.k-state-selected td {
            background: none !important;
        }

            .zonesview.k-grid .k-master-row.k-alt,
            .zonesview.k-grid .k-master-row.k-alt:hover,
            .zonesview.k-grid .k-master-row.k-alt.k-state-selected,
            .zonesview.k-grid .k-master-row.k-alt.k-state-selected td {
                background: #fafafd !important;
            }

            .zonesview.k-grid .k-master-row.k-state-selected .g.sr-selected {
                background: #ddd;
            }
</style>";

    /// <summary>
    /// Picks the wide or narrow layout from ViewModel.IsActionsMenuExpanded on each render; the two
    /// layouts use disjoint sequence ranges, 1 to 197 and 198 to 225, so switching replaces the
    /// whole subtree instead of patching one into the other.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, Styles);

        if (ViewModel.IsActionsMenuExpanded)
        {
            RenderExpandedMenu(builder);
        }
        else
        {
            RenderCollapsedMenu(builder);
        }
    }

    /// <summary>
    /// Wide layout: a header with the title and the list toggle, the optional action list with
    /// inline sub-actions for selected items, then either the search section or the zones section.
    /// </summary>
    private void RenderExpandedMenu(RenderTreeBuilder builder)
    {
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "colheader-doc");
        builder.AddAttribute(3, "style", "width: 250px; display:inline-flex;");
        builder.AddContent(4, L["Actions_Title"].Value);
        // The two toggle buttons differ only in tooltip and icon but use separate sequences, 5 to
        // 10 and 11 to 16, so the renderer treats them as different elements when the state flips.
        if (IsActionsListExpanded)
        {
            builder.OpenElement(5, "button");
            builder.AddAttribute(6, "class", "iconbutton icongrey");
            builder.AddAttribute(7, "style", "margin: 2px; padding: 0px; width:20px; align-self:flex-end");
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleActionsListCollapse));
            builder.AddAttribute(9, "title", L["Button_Actions_Collapse_ToolTip"].Value);
            builder.AddMarkupContent(10, "<svg class=\"icon\"><use xlink:href=\"#icon-expandless\"></use></svg>");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(11, "button");
            builder.AddAttribute(12, "class", "iconbutton icongrey");
            builder.AddAttribute(13, "style", "margin:2px; padding: 0px; width:20px; align-self:flex-end");
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleActionsListCollapse));
            builder.AddAttribute(15, "title", L["Button_Actions_Expand_ToolTip"].Value);
            builder.AddMarkupContent(16, "<svg class=\"icon\"><use xlink:href=\"#icon-expandmore\"></use></svg>");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(17, "<div class=\"hl\"></div>");

        if (IsActionsListExpanded)
        {
            foreach (var item in ViewModel.ActionItems)
            {
                // A selected item gets the expanded class on both its button and its label, and
                // its sub-action list is rendered right below the button.
                var expandedClass = item.IsSelected ? " expanded" : "";

                builder.OpenElement(18, "button");
                builder.AddAttribute(19, "class", "iconbutton iconblue actionitem" + expandedClass);
                builder.AddAttribute(20, "title", item.ToolTip);
                // Clicking an action hands the item to ComposeContextMenuActions; each lambda
                // captures its own item because foreach declares a fresh variable per iteration.
                builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.ImageViewerViewModel.ComposeContextMenuActions(item)));
                // Blazor renders a boolean attribute only when true, so enabled items carry no
                // disabled attribute.
                builder.AddAttribute(22, "disabled", !item.IsEnabled);
                builder.OpenElement(23, "svg");
                builder.AddAttribute(24, "class", "iconaction");
                // The icon goes in at sequence 25 plus its ActionIcons index, e.g.
                // icon-actionconfirm at index 5 gives 30; an unknown icon leaves the svg empty.
                AddActionIcon(builder, 25, item.Icon);
                builder.CloseElement();
                builder.OpenElement(34, "span");
                builder.AddAttribute(35, "class", "actionitemtext" + expandedClass);
                builder.AddContent(36, item.DisplayName);
                builder.CloseElement();
                builder.CloseElement();

                if (item.IsSelected)
                {
                    builder.OpenElement(37, "div");
                    builder.AddAttribute(38, "class", "actionsubitems");
                    foreach (var subItem in item.Items)
                    {
                        builder.OpenElement(39, "span");
                        builder.AddAttribute(40, "class", "actionsubitem");
                        // Sub-action clicks pass only the sub-item Key to RunContext.
                        builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.ImageViewerViewModel.RunContext(subItem.Key)));
                        builder.AddContent(42, subItem.Name);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
            }
            builder.AddMarkupContent(43, "<div class=\"hl\"></div>");
        }

        // The search and zones sections are exclusive; ContentSearchVisibility picks which one
        // follows the actions.
        if (ViewModel.ContentSearchVisibility)
        {
            RenderContentSearch(builder);
        }
        else
        {
            RenderZonesOnPage(builder);
        }
    }

    /// <summary>
    /// Search section: header, search button, text box with a clear button, then a previous/next
    /// result bar and a single-select result grid, both shown only while
    /// ContentSearchResultVisibility is set.
    /// </summary>
    private void RenderContentSearch(RenderTreeBuilder builder)
    {
        builder.OpenElement(44, "div");
        builder.AddAttribute(45, "class", "colheader-doc");
        builder.AddAttribute(46, "style", "width: 250px;");
        builder.AddContent(47, L["SearchDocuments_Title"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(48, "\r\n<div class=\"hl\"></div>\r\n");

        builder.OpenElement(49, "div");
        builder.AddAttribute(50, "style", "margin: 16px;display: flex; align-content: stretch;");
        builder.OpenElement(51, "button");
        builder.AddAttribute(52, "class", "iconbutton icongrey");
        builder.AddAttribute(53, "title", L["Start_Search_ToolTip"].Value);
        // The EventCallback awaits the async lambda, so the component re-renders after
        // SearchContent completes.
        builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await ViewModel.SearchContent()));
        builder.AddMarkupContent(55, "<svg class=\"icon\"><use xlink:href=\"#icon-search\"></use></svg>");
        builder.CloseElement();
        builder.AddMarkupContent(56, "\r\n");

        // Telerik inputs take a ValueExpression alongside Value and ValueChanged for two-way
        // binding; this one names the same property that ValueChanged writes.
        Expression<Func<string>> searchTextExpression = () => ViewModel.ContentSearchText;
        builder.OpenElement(57, "div");
        // Key presses inside the text box bubble up to this wrapping div and are passed to
        // SearchKeyDown.
        builder.AddAttribute(58, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => SearchKeyDown(e)));
        builder.OpenComponent<TelerikTextBox>(59);
        builder.AddComponentParameter(60, "Placeholder", "L[Zoek in documenten...]");
        builder.AddComponentParameter(61, "Class", "searchbox");
        builder.AddComponentParameter(62, "Value", ViewModel.ContentSearchText);
        builder.AddComponentParameter(63, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ViewModel.ContentSearchText = value));
        builder.AddComponentParameter(64, "ValueExpression", searchTextExpression);
        builder.CloseComponent();
        builder.CloseElement();

        // The clear button appears only while the text has a non-whitespace character, e.g. it is
        // hidden for a text of two spaces.
        if (!string.IsNullOrWhiteSpace(ViewModel.ContentSearchText))
        {
            builder.OpenElement(65, "button");
            builder.AddAttribute(66, "class", "iconbutton icongrey");
            builder.AddAttribute(67, "title", L["Button_Search_Clear_ToolTip"].Value);
            builder.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.ClearSearchContent()));
            builder.AddMarkupContent(69, "<svg class=\"icon\"><use xlink:href=\"#icon-clear\"></use></svg>");
            builder.CloseElement();
        }
        builder.CloseElement();

        if (ViewModel.ContentSearchResultVisibility)
        {
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "style", "display: flex; width: 245px; justify-content:space-between; align-items:center; padding: 0px 16px 0px 16px; background-color: var(--color-orangesearchresult); margin: 2px;");
            builder.OpenElement(72, "button");
            builder.AddAttribute(73, "class", "iconbutton iconorange");
            builder.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.SelectPrevSearchResult()));
            builder.AddAttribute(75, "title", L["Button_Result_Previous_ToolTip"].Value);
            builder.AddMarkupContent(76, "<svg class=\"icon\" style=\"width: 18px;\"><use xlink:href=\"#icon-arrowleft\"></use></svg>");
            builder.CloseElement();
            builder.AddMarkupContent(77, "\r\n");
            builder.OpenElement(78, "span");
            // Position reads as ContentSearchIndexViewer / ContentSearchCount, e.g. 2 / 7.
            builder.AddContent(79, ViewModel.ContentSearchIndexViewer);
            builder.AddContent(80, " / ");
            builder.AddContent(81, ViewModel.ContentSearchCount);
            builder.CloseElement();
            builder.AddMarkupContent(82, "\r\n");
            builder.OpenElement(83, "button");
            builder.AddAttribute(84, "class", "iconbutton iconorange");
            builder.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.SelectNextSearchResult()));
            builder.AddAttribute(86, "title", L["Button_Result_Next_ToolTip"].Value);
            builder.AddMarkupContent(87, "<svg class=\"icon\" style=\"width: 18px;\"><use xlink:href=\"#icon-arrowright\"></use></svg>");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.AddMarkupContent(88, "<div class=\"hl\"></div>");

        // Rows come from ContentSearchResults; the highlighted row is driven by
        // SelectedSearchResultList and changes are reported through OnSelectSearchResult.
        if (ViewModel.ContentSearchResultVisibility)
        {
            builder.OpenComponent<TelerikGrid<ContentSearchResult>>(89);
            builder.AddComponentParameter(90, "Data", ViewModel.ContentSearchResults);
            builder.AddComponentParameter(91, "Pageable", false);
            builder.AddComponentParameter(92, "Class", "gridmain contentsearch");
            builder.AddComponentParameter(93, "Groupable", false);
            builder.AddComponentParameter(94, "Navigable", true);
            builder.AddComponentParameter(95, "Sortable", false);
            builder.AddComponentParameter(96, "EditMode", GridEditMode.Inline);
            builder.AddComponentParameter(97, "FilterMode", GridFilterMode.None);
            builder.AddComponentParameter(98, "SelectionMode", GridSelectionMode.Single);
            builder.AddComponentParameter(99, "SelectedItemsChanged", EventCallback.Factory.Create<IEnumerable<ContentSearchResult>>(this, list => OnSelectSearchResult(list)));
            builder.AddComponentParameter(100, "SelectedItems", ViewModel.SelectedSearchResultList);
            builder.AddComponentParameter(101, "GridColumns", new RenderFragment(RenderSearchResultColumns));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Three result columns; only the document column has a template, while the page and occurrence
    /// columns show their fields as plain text. Sequences 107 to 117 belong to the cell template,
    /// so the next literal here is 118.
    /// </summary>
    private void RenderSearchResultColumns(RenderTreeBuilder builder)
    {
        builder.OpenComponent<GridColumn>(102);
        builder.AddComponentParameter(103, "Field", "DocIndexViewer");
        builder.AddComponentParameter(104, "Title", L["Search_Header_Document"].Value);
        builder.AddComponentParameter(105, "Width", "100px;");
        // Each document cell is drawn by RenderSearchResultCell with the row cast from the
        // template's object context.
        builder.AddComponentParameter(106, "Template", new RenderFragment<object>(context => cellBuilder => RenderSearchResultCell(cellBuilder, context as ContentSearchResult)));
        builder.CloseComponent();
        builder.AddMarkupContent(118, "\r\n");

        builder.OpenComponent<GridColumn>(119);
        builder.AddComponentParameter(120, "Field", "PageIndexViewer");
        builder.AddComponentParameter(121, "Title", L["Search_Header_Page"].Value);
        builder.AddComponentParameter(122, "Width", "auto");
        builder.CloseComponent();
        builder.AddMarkupContent(123, "\r\n");

        builder.OpenComponent<GridColumn>(124);
        builder.AddComponentParameter(125, "Field", "Occurences");
        builder.AddComponentParameter(126, "Title", L["Search_Header_Found"].Value);
        builder.AddComponentParameter(127, "Width", "auto");
        builder.CloseComponent();
    }

    /// <summary>
    /// Document cell: a type icon colored by the result's ColorClass and marked as selected or not,
    /// followed by the document index.
    /// </summary>
    private void RenderSearchResultCell(RenderTreeBuilder builder, ContentSearchResult result)
    {
        // Selection is by reference: only the very object held in SelectedSearchResult gets
        // sr-selected, and an equal copy does not.
        var selectionClass = ReferenceEquals(result, ViewModel.SelectedSearchResult) ? "sr-selected" : "sr";
        // The sequence travels with the icon so that a change of icon is seen as a different node
        // and replaced.
        var (sequence, icon) = GetDocumentIcon(result);

        builder.OpenElement(107, "svg");
        builder.AddAttribute(108, "class", "icon contentsearchicon " + result.ColorClass + " " + selectionClass);
        builder.AddMarkupContent(sequence, $"<use xlink: href=\"#{icon}\"></use>");
        builder.CloseElement();
        builder.AddMarkupContent(116, "\r\n");
        builder.AddContent(117, result.DocIndexViewer);
    }

    /// <summary>
    /// Maps a result to an icon id and its own sequence in 109 to 115; email origins are checked
    /// before the file name, so an attachment named report.pdf still gets the mail icon.
    /// </summary>
    private static (int Sequence, string Icon) GetDocumentIcon(ContentSearchResult result)
    {
        if (result.Document.OriginType == OriginTypes.Email || result.Document.OriginType == OriginTypes.EmailAttachment)
        {
            return (109, "icon-doctypemail");
        }

        // Extensions are matched after ToLower, e.g. Scan.TIFF gives .tiff and the image icon; a
        // name without an extension gives an empty string and falls through to the general icon.
        return Path.GetExtension(result.Document.OriginalFileName).ToLower() switch
        {
            ".png" or ".jpg" or ".dwg" or ".tif" or ".gif" or ".dxf" or ".bmp" or ".psd" or ".tiff" or ".jpeg" => (110, "icon-doctypeimage"),
            ".pdf" => (111, "icon-doctypepdf"),
            ".rtf" or ".doc" or ".txt" or ".odt" or ".htm" or ".xml" or ".docx" or ".html" => (112, "icon-doctypeword"),
            ".ppt" or ".pot" or ".pps" or ".pptx" or ".potx" or ".ppsx" => (113, "icon-doctypeppt"),
            ".xls" or ".ods" or ".csv" or ".xlsm" or ".xlsx" => (114, "icon-doctypeexcel"),
            _ => (115, "icon-doctypegeneral")
        };
    }

    /// <summary>
    /// Zones section: previous and next zone buttons around SelectedZoneIndex / ZonesCount, then a
    /// multi-select grid of the page's zones.
    /// </summary>
    private void RenderZonesOnPage(RenderTreeBuilder builder)
    {
        builder.OpenElement(128, "div");
        builder.AddAttribute(129, "class", "colheader-doc");
        builder.AddAttribute(130, "style", "width: 250px;");
        builder.AddContent(131, L["ZonesOnPage_Title"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(132, "<div class=\"hl\"></div>");

        builder.OpenElement(133, "div");
        builder.AddAttribute(134, "class", "actiondivwidth");
        builder.AddAttribute(135, "style", "justify-content:space-between; align-items:center;");
        builder.OpenElement(136, "button");
        builder.AddAttribute(137, "class", "iconbutton iconblue");
        builder.AddAttribute(138, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.ImageViewerViewModel.SelectPrevZone()));
        builder.AddAttribute(139, "title", L["Button_Zone_Previous_ToolTip"].Value);
        builder.AddMarkupContent(140, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowcircleleft\"></use></svg><span style=\"color: var(--color-strong);font-size: 14px; margin-left: 4px;\"></span>");
        builder.CloseElement();
        builder.AddMarkupContent(141, "\r\n");
        builder.OpenElement(142, "span");
        builder.AddContent(143, ViewModel.ImageViewerViewModel.SelectedZoneIndex);
        builder.AddContent(144, " / ");
        builder.AddContent(145, ViewModel.ImageViewerViewModel.ZonesCount);
        builder.CloseElement();
        builder.AddMarkupContent(146, "\r\n");
        builder.OpenElement(147, "button");
        builder.AddAttribute(148, "class", "iconbutton iconblue");
        builder.AddAttribute(149, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.ImageViewerViewModel.SelectNextZone()));
        builder.AddAttribute(150, "title", L["Button_Zone_Next_ToolTip"].Value);
        builder.AddMarkupContent(151, "<span style=\"color: var(--color-strong); font-size: 14px; margin-right: 4px;\"></span>");
        builder.AddMarkupContent(152, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowcircleright\"></use></svg>");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(153, "<div class=\"hl\"></div>");

        var imageViewer = ViewModel.ImageViewerViewModel;
        builder.OpenComponent<TelerikGrid<SelectionZoneZ>>(154);
        builder.AddComponentParameter(155, "Data", imageViewer.Zones);
        builder.AddComponentParameter(156, "Pageable", true);
        builder.AddComponentParameter(157, "Class", "gridmain zonesview no-pager no-group-header");
        builder.AddComponentParameter(158, "SelectedItemsChanged", EventCallback.Factory.Create<IEnumerable<SelectionZoneZ>>(this, zonesList => OnSelect(zonesList)));
        // Paging is on, but the page size equals the zone count, so every zone sits on one page
        // and the pager is hidden by the no-pager class; Math.Max keeps the size at least 1, e.g.
        // 0 zones give 1 and 12 zones give 12.
        builder.AddComponentParameter(159, "PageSize", Math.Max(imageViewer.Zones.Count, 1));
        builder.AddComponentParameter(160, "Navigable", true);
        // SelectedZonesGrid is the same list OnSelect rewrites, so the grid's selection and the
        // zone flags are updated together.
        builder.AddComponentParameter(161, "SelectedItems", imageViewer.SelectedZonesGrid);
        builder.AddComponentParameter(162, "Sortable", false);
        // Grouping is enabled while the no-group-header class hides the grouping area, so users
        // cannot regroup; grid state is passed to OnStateInitHandler and OnStateChangedHandler.
        builder.AddComponentParameter(163, "Groupable", true);
        builder.AddComponentParameter(164, "EditMode", GridEditMode.Inline);
        // A delete command deletes the currently selected zones; the command's row argument is not
        // used.
        builder.AddComponentParameter(165, "OnDelete", EventCallback.Factory.Create<GridCommandEventArgs>(this, () => ViewModel.ImageViewerViewModel.DeleteSelectedZones()));
        builder.AddComponentParameter(166, "FilterMode", GridFilterMode.None);
        builder.AddComponentParameter(167, "SelectionMode", GridSelectionMode.Multiple);
        builder.AddComponentParameter(168, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => HandleKeyDown(e)));
        builder.AddComponentParameter(169, "OnStateInit", EventCallback.Factory.Create<GridStateEventArgs<SelectionZoneZ>>(this, args => OnStateInitHandler(args)));
        builder.AddComponentParameter(170, "OnStateChanged", EventCallback.Factory.Create<GridStateEventArgs<SelectionZoneZ>>(this, args => OnStateChangedHandler(args)));
        builder.AddComponentParameter(171, "GridColumns", new RenderFragment(RenderZoneColumns));
        // Stores the rendered grid in GridRef; sequence 197 comes after the column template range
        // 172 to 196.
        builder.AddComponentReferenceCapture(197, grid => GridRef = (TelerikGrid<SelectionZoneZ>)grid);
        builder.CloseComponent();
    }

    /// <summary>
    /// Zone columns: text and refusal ground share the same cell styling, and a 1px G column
    /// supplies the group headers.
    /// </summary>
    private void RenderZoneColumns(RenderTreeBuilder builder)
    {
        builder.OpenComponent<GridColumn>(172);
        builder.AddComponentParameter(173, "Field", "Text");
        builder.AddComponentParameter(174, "Title", L["ZonesOnPage_Header_Text"].Value);
        builder.AddComponentParameter(175, "Width", "auto");
        builder.AddComponentParameter(176, "Template", new RenderFragment<object>(context => cellBuilder =>
        {
            var zone = context as SelectionZoneZ;
            cellBuilder.OpenElement(177, "div");
            // Both cells take the zone's color class plus its selection class, so a selected zone
            // is highlighted in each column.
            cellBuilder.AddAttribute(178, "class", GetZoneCellClass(zone));
            cellBuilder.AddContent(179, zone.GetText());
            cellBuilder.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(180, "\r\n");

        builder.OpenComponent<GridColumn>(181);
        builder.AddComponentParameter(182, "Field", "DescriptionValue");
        builder.AddComponentParameter(183, "Title", L["ZonesOnPage_Header_RefusalGround"].Value);
        builder.AddComponentParameter(184, "Width", "60px");
        builder.AddComponentParameter(185, "Template", new RenderFragment<object>(context => cellBuilder =>
        {
            var zone = context as SelectionZoneZ;
            cellBuilder.OpenElement(186, "div");
            cellBuilder.AddAttribute(187, "class", GetZoneCellClass(zone));
            cellBuilder.AddContent(188, zone.GetDescriptionValue());
            cellBuilder.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(189, "\r\n");

        // Field G is shown only 1px wide; its GroupHeaderTemplate localizes the group value with a
        // Group_ prefix, e.g. value X reads key Group_X, and a null value reads Group_.
        builder.OpenComponent<GridColumn>(190);
        builder.AddComponentParameter(191, "Field", "G");
        builder.AddComponentParameter(192, "Width", "1px");
        builder.AddComponentParameter(193, "GroupHeaderTemplate", new RenderFragment<GridGroupHeaderTemplateContext>(context => headerBuilder =>
        {
            headerBuilder.OpenElement(194, "div");
            headerBuilder.AddAttribute(195, "style", "margin-left: auto; margin-right:auto;");
            headerBuilder.AddContent(196, L["Group_" + context.Value?.ToString()].Value);
            headerBuilder.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Joins the zone's color class with sr-selected or s, e.g. color r on a selected zone gives "r
    /// sr-selected", matching the div.r and div.sr-selected styles.
    /// </summary>
    private static string GetZoneCellClass(SelectionZoneZ zone)
    {
        return zone.GetGridColor() + " " + (zone.GetIsSelected() ? "sr-selected" : "s");
    }

    /// <summary>
    /// Narrow layout: a 48px column of icon-only action buttons; a selected item's name and
    /// sub-actions render as a popup nested inside its button, placed to its left by the
    /// actionsubitemspopup style.
    /// </summary>
    private void RenderCollapsedMenu(RenderTreeBuilder builder)
    {
        builder.OpenElement(198, "div");
        builder.AddAttribute(199, "style", "width: 48px; flex-direction: column; display: flex;  align-items:center;");
        foreach (var item in ViewModel.ActionItems)
        {
            var expandedClass = item.IsSelected ? " expanded" : "";

            builder.OpenElement(200, "button");
            builder.AddAttribute(201, "style", "padding-left: 12px;");
            builder.AddAttribute(202, "title", item.ToolTip);
            builder.AddAttribute(203, "class", "iconbutton iconblue actionitem" + expandedClass);
            builder.AddAttribute(204, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.ImageViewerViewModel.ComposeContextMenuActions(item)));
            builder.AddAttribute(205, "disabled", !item.IsEnabled);
            builder.OpenElement(206, "svg");
            builder.AddAttribute(207, "class", "iconaction");
            // The icon sequence is 208 plus the ActionIcons index, e.g. icon-actionundo at index 8
            // gives 216, the last slot before 217.
            AddActionIcon(builder, 208, item.Icon);
            builder.CloseElement();

            // Only selected items get the popup, so the popup markup is absent for all others
            // rather than hidden by CSS.
            if (item.IsSelected)
            {
                builder.OpenElement(217, "div");
                builder.AddAttribute(218, "class", "actionsubitemspopup" + expandedClass);
                builder.OpenElement(219, "span");
                builder.AddAttribute(220, "class", "actionitemtextpopup");
                builder.AddContent(221, item.DisplayName);
                builder.CloseElement();
                foreach (var subItem in item.Items)
                {
                    builder.OpenElement(222, "div");
                    builder.AddAttribute(223, "class", "actionsubitempopup");
                    builder.AddAttribute(224, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.ImageViewerViewModel.RunContext(subItem.Key)));
                    builder.AddContent(225, subItem.Name);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Adds the use reference for a known icon at firstSequence plus its index, so each icon has
    /// its own sequence; an icon not in ActionIcons adds nothing.
    /// </summary>
    private static void AddActionIcon(RenderTreeBuilder builder, int firstSequence, string icon)
    {
        // IndexOf compares the whole id, case included, so only an exact match such as
        // icon-actionundo is found.
        var index = Array.IndexOf(ActionIcons, icon);
        if (index >= 0)
        {
            builder.AddMarkupContent(firstSequence + index, $"<use xlink: href=\"#{icon}\"></use>");
        }
    }


}
