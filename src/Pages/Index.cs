/*
 * Renders the overview page: a header with a localized title, a search box, a column chooser and
 * Refresh and Import buttons, above a paged, sortable and filterable grid of ExternalProcessInfo
 * rows. Data, handlers and most state come from the IndexModel base class. The grid pulls its rows
 * through ReadItems on each read request, and SearchText, PageSize and CurrentPage are bound
 * two-way, so user changes are written back into the base. The Columns list of ints decides which
 * grid columns appear and in what order, each int being matched against a ColumnTypes value. The
 * search box, column chooser and grid render only once ViewModel is non-null, while the title and
 * the two buttons render from the first pass.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using CECommon;
using CECommon.Structures;
namespace CyteNix.Pages {
    /// <summary>
    /// ASP.NET Core applies both attributes together. A request must come from an authenticated
    /// user, and that user must also meet the policy named AppOverview; if either check fails, the
    /// page is not rendered for that request.
    /// </summary>
    [Authorize]
    [Authorize(Policy = "AppOverview")]
    [Route("/{Filter?}")]
    public class Index : IndexModel {
        #pragma warning disable 1998
        /// <summary>
        /// Rebuilds the whole page in one pass each time the component renders. The integer given
        /// to each builder call is a fixed sequence number for that call site, and Blazor uses it
        /// to match frames between renders. Calls inside loops and templates reuse the same numbers
        /// on each iteration, which is expected. A new call site needs its own number. Every Open
        /// call must be closed in nesting order, or the tree becomes malformed.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder) {
            // <div class="content" style="padding-top: 66px;">
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "content");
            __builder.AddAttribute(2, "style", "padding-top: 66px;");
            // Emits static markup in one frame. It contains an invisible, zero-size SVG sprite
            // whose symbols are drawn elsewhere by id through use elements, and then the page's
            // two stylesheet links. The symbol fills come from CSS custom properties. Renaming a
            // symbol id here also means renaming each use reference to it in the buttons further
            // down.
            __builder.AddMarkupContent(3, "<svg aria-hidden=\"true\" style=\"position: absolute; width: 0; height: 0; overflow: hidden;\" version=\"1.1\" xmlns=\"http://www.w3.org/2000/svg\" xmlns:xlink=\"http://www.w3.org/1999/xlink\"><defs><symbol id=\"icon-batchprocessready\" viewBox=\"0 0 20 20\"><path fill=\"var(--color-bluelight)\" d=\"M10 0C4.48 0 0 4.48 0 10s4.48 10 10 10 10-4.48 10-10S15.52 0 10 0\"></path>\r\n                 <path fill=\"var(--color-bluedark)\" d=\"M7.5 6.15L13.75 10 7.5 13.85z\"></path></symbol>\r\n\r\n            <symbol id=\"icon-batchprocesssuspended\" viewBox=\"0 0 20 20\"><path fill=\"var(--color-orangelight)\" d=\"M10 0C4.48 0 0 4.48 0 10s4.48 10 10 10 10-4.48 10-10S15.52 0 10 0\"></path>\r\n                 <path fill=\"var(--color-orangedark)\" d=\"M7.5 6.15L13.75 10 7.5 13.85z\"></path></symbol>\r\n\r\n            <symbol id=\"icon-batchdownload\" viewBox=\"0 0 20 20\"><path fill=\"var(--color-greenlight)\" d=\"M20 10c0-5.52-4.48-10-10-10S0 4.48 0 10s4.48 10 10 10 10-4.48 10-10\"></path>\r\n                 <path fill=\"var(--color-greendark)\" d=\"M14.24 10.2c.19.19.19.49 0 .68l-3.9 3.9c-.19.19-.49.19-.68 0l-3.9-3.9a.477.477 0 0 1 0-.68l.44-.44c.19-.19.5-.19.69.01l2.31 2.42V6.41c0-.27.22-.48.48-.48h.64c.27 0 .48.22.48.48v5.77l2.31-2.42c.19-.2.5-.2.69-.01l.44.45z\"></path></symbol>        \r\n            <symbol id=\"icon-batchimport\" viewBox=\"0 0 64 64\"><path d=\"M51.6 26.773c-1.813-9.2-9.893-16.107-19.6-16.107-7.707 0-14.4 4.373-17.733 10.773-8.027 0.853-14.267 7.653-14.267 15.893 0 8.827 7.173 16 16 16h34.667c7.36 0 13.333-5.973 13.333-13.333 0-7.040-5.467-12.747-12.4-13.227zM37.333 34.667v10.667h-10.667v-10.667h-8l13.333-13.333 13.333 13.333h-8z\"></path></symbol></defs></svg>        \r\n\r\n    <link rel=\"stylesheet\" type=\"text/css\" href=\"css/Index.css\">\r\n    <link rel=\"stylesheet\" type=\"text/css\" href=\"css/GridControls.css\">\r\n\r\n    ");
            // <div class="outer">
            __builder.OpenElement(4, "div");
            // Header strip split into three parts marked first, second and third: the title, the
            // search box, and the action area.
            __builder.AddAttribute(5, "class", "outer");
            // <div class="first title">
            __builder.OpenElement(6, "div");
            __builder.AddAttribute(7, "class", "first title");
            // The localizer is looked up again on each render, so the title follows the current UI
            // culture. With the default localizer, a missing key shows the key name itself.
            __builder.AddContent(8, L["Overview"]);
            __builder.CloseElement();
            // While ViewModel is null the search box is left out entirely, because its value
            // binding reads ViewModel.SearchText. The same guard comes back for the column chooser
            // and the grid.
            if (ViewModel != null)
            {
                __builder.OpenElement(9, "div");
                __builder.AddAttribute(10, "class", "second search");
                // The keydown handler sits on the wrapping div rather than on the text box. Key
                // presses in the inner input bubble up to SearchKeyDown, which decides which keys
                // have any effect.
                __builder.AddAttribute(11, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, SearchKeyDown));
                __builder.OpenComponent<TelerikTextBox>(12);
                // The cast turns the localized string into the plain string the Placeholder
                // parameter takes.
                __builder.AddComponentParameter(13, "Placeholder", (string)(L["Search"]));
                __builder.AddComponentParameter(14, "Class", "searchbox");
                // Value, ValueChanged and ValueExpression together form a two-way binding: the box
                // shows ViewModel.SearchText, and each change the box reports is written back into
                // that property. The expression form lets the component identify the bound
                // property.
                __builder.AddComponentParameter(15, "Value", (string)(ViewModel.SearchText));
                // This callback only assigns SearchText. It starts no data reload itself, so any
                // reload on search goes through SearchKeyDown.
                __builder.AddComponentParameter(16, "ValueChanged", (EventCallback<string>)EventCallback.Factory.Create<string>(this, RuntimeHelpers.CreateInferredEventCallback(this, __value => ViewModel.SearchText = __value, ViewModel.SearchText)));
                __builder.AddComponentParameter(17, "ValueExpression", (System.Linq.Expressions.Expression<System.Func<string>>)(() => ViewModel.SearchText));
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            // <div class="third">
            __builder.OpenElement(18, "div");
            // Action area with the column chooser and two buttons. The buttons sit outside the
            // ViewModel guard, so they appear before ViewModel is set.
            __builder.AddAttribute(19, "class", "third");
            if (ViewModel != null)
            {
                __builder.OpenComponent<global::CyteNix.Shared.GridColumnChooser>(20);
                __builder.AddComponentParameter(21, "GridId", "overview");
                // GetAvailableColumns is called again on every render. SelectedColumns passes the
                // same Columns list that the grid iterates below, so the chooser and the grid
                // start from one selection. The ints returned through OnApply must be ColumnTypes
                // values cast to int to match the switch that builds the grid columns.
                __builder.AddComponentParameter(22, "AvailableColumns", (GetAvailableColumns()));
                __builder.AddComponentParameter(23, "SelectedColumns", (Columns));
                // Apply and reset go to the base's async handlers. After an EventCallback handler
                // finishes, Blazor re-renders this component, which rebuilds the grid columns from
                // Columns.
                __builder.AddComponentParameter(24, "OnApply", (EventCallback<List<int>>)EventCallback.Factory.Create<List<int>>(this, ApplyUserColumnsAsync));
                __builder.AddComponentParameter(25, "OnReset", (EventCallback)EventCallback.Factory.Create(this, ResetUserColumnsAsync));
                __builder.CloseComponent();
            }
            // <button class="btn btnsecondary" onclick="@RefreshCollection">
            __builder.OpenElement(26, "button");
            __builder.AddAttribute(27, "class", "btn btnsecondary");
            // Clicking Refresh calls RefreshCollection; the EventCallback wrapper re-renders the
            // page when it returns.
            __builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RefreshCollection));
            // <span>@L["Refresh"]</span>
            __builder.OpenElement(29, "span");
            __builder.AddContent(30, L["Refresh"]);
            __builder.CloseElement();
            __builder.CloseElement();
            // Whitespace text between the two buttons, which keeps the same gap between them that
            // the inline markup has.
            __builder.AddMarkupContent(31, "\r\n            ");
            __builder.OpenElement(32, "button");
            __builder.AddAttribute(33, "class", "btn btnprimary");
            // The Import button calls NavToBatchImport. Its icon references the icon-batchimport
            // symbol from the hidden sprite above.
            __builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavToBatchImport));
            // <svg class="icon"><use xlink:href="#icon-batchimport"></use></svg>
            __builder.AddMarkupContent(35, "<svg class=\"icon\"><use xlink:href=\"#icon-batchimport\"></use></svg>\r\n                ");
            // <span>@L["Import"]</span>
            __builder.OpenElement(36, "span");
            __builder.AddContent(37, L["Import"]);
            __builder.CloseElement();
            __builder.CloseElement();
            // Closes the third div and then the outer header div, so the grid that follows is a
            // sibling of the header inside the content div.
            __builder.CloseElement();
            __builder.CloseElement();
            // The grid renders only once ViewModel exists. It gets no data collection here; its
            // rows come through the OnRead handler.
            if (ViewModel != null)
            {
                __builder.OpenComponent<TelerikGrid<ExternalProcessInfo>>(38);
                // With OnRead, the grid hands paging, sorting and filtering to ReadItems. For each
                // request it passes the current page, sort and filter state, and ReadItems must
                // supply that page's rows and the total count.
                __builder.AddComponentParameter(39, "OnRead", (EventCallback<GridReadEventArgs>)EventCallback.Factory.Create<GridReadEventArgs>(this, ReadItems));
                __builder.AddComponentParameter(40, "SelectionMode", GridSelectionMode.Single);
                // Height follows the viewport minus a fixed 220px for the header area, so the grid
                // scrolls inside itself rather than the page scrolling.
                __builder.AddComponentParameter(41, "Height", "calc(100vh - 220px)");
                __builder.AddComponentParameter(42, "Class", "bottomBorder usergrid filtergrid");
                // The column menu and drag reordering are off, so only the order of entries in
                // Columns sets the column order.
                __builder.AddComponentParameter(43, "ShowColumnMenu", false);
                __builder.AddComponentParameter(44, "Reorderable", false);
                __builder.AddComponentParameter(45, "Pageable", true);
                __builder.AddComponentParameter(46, "Sortable", true);
                // Pageable, Sortable and the filter-menu mode turn on the pager, header sorting
                // and per-column filter menus. Single columns below opt out by setting Filterable
                // or Sortable to false.
                __builder.AddComponentParameter(47, "FilterMode", GridFilterMode.FilterMenu);
                // The lambdas pass the typed state argument on to OnStateInit, when the grid sets
                // up its state, and to OnGridStateChanged, after the user changes paging, sorting,
                // filtering and similar state.
                __builder.AddComponentParameter(48, "OnStateInit", (EventCallback<GridStateEventArgs<ExternalProcessInfo>>)EventCallback.Factory.Create<GridStateEventArgs<ExternalProcessInfo>>(this, args => OnStateInit(args)));
                __builder.AddComponentParameter(49, "OnStateChanged", (EventCallback<GridStateEventArgs<ExternalProcessInfo>>)EventCallback.Factory.Create<GridStateEventArgs<ExternalProcessInfo>>(this, args => OnGridStateChanged(args)));
                // PageSize and CurrentPage are bound two-way like the search text. The grid reads
                // them from the base and writes the user's choices back, so setting them in the
                // base before a render moves the grid to that page size and page.
                __builder.AddComponentParameter(50, "PageSize", (PageSize));
                __builder.AddComponentParameter(51, "PageSizeChanged", (EventCallback<int>)EventCallback.Factory.Create<int>(this, RuntimeHelpers.CreateInferredEventCallback(this, __value => PageSize = __value, PageSize)));
                __builder.AddComponentParameter(52, "Page", (CurrentPage));
                __builder.AddComponentParameter(53, "PageChanged", (EventCallback<int>)EventCallback.Factory.Create<int>(this, RuntimeHelpers.CreateInferredEventCallback(this, __value => CurrentPage = __value, CurrentPage)));
                // Pager settings: an input box for typing a page number, page-size choices taken
                // from PageSizes, and five numbered page buttons.
                __builder.AddAttribute(54, "GridSettings", (RenderFragment)((RenderTreeBuilder __builder2) => {
                    __builder2.OpenComponent<GridPagerSettings>(55);
                    __builder2.AddComponentParameter(56, "InputType", PagerInputType.Input);
                    __builder2.AddComponentParameter(57, "PageSizes", (PageSizes));
                    __builder2.AddComponentParameter(58, "ButtonCount", 5);
                    __builder2.CloseComponent();
                }));
                // Builds the grid columns from Columns in list order, so the first entry becomes
                // the leftmost column. Each int is compared with ColumnTypes values cast to int.
                // An entry that matches no case adds nothing, and a value listed twice adds its
                // column twice. For example, Columns holding Id, ActivityState and DateCreated
                // gives an 80px ProcessId column, a 220px state column and an auto-width date
                // column, in that order.
                __builder.AddAttribute(59, "GridColumns", (RenderFragment)((RenderTreeBuilder __builder2) => {
                    foreach (var column in Columns)
                    {
                        switch (column)
                        {
                            case (int)ColumnTypes.Id:
                                __builder2.OpenComponent<GridColumn>(60);
                                // Field names the ExternalProcessInfo property that the grid sorts
                                // and filters on and puts into the request it sends to ReadItems.
                                // The Template below only changes how the value is drawn, not what
                                // is sorted or filtered.
                                __builder2.AddComponentParameter(61, "Field", "ProcessId");
                                __builder2.AddComponentParameter(62, "Title", (string)(L["List_Id"]));
                                __builder2.AddComponentParameter(63, "Width", "80px");
                                // Replaces the default filter menu with the shared TextFilterMenu.
                                // It receives the context the grid provides, so the chosen filter
                                // goes into the grid's own filter state.
                                __builder2.AddComponentParameter(64, "FilterMenuTemplate", (RenderFragment<FilterMenuTemplateContext>)((filterContext) => (RenderTreeBuilder __builder3) => {
                                    __builder3.OpenComponent<global::CyteNix.Shared.TextFilterMenu>(65);
                                    __builder3.AddComponentParameter(66, "FilterContext", (filterContext));
                                    __builder3.CloseComponent();
                                }));
                                // Each cell template casts the row object back to
                                // ExternalProcessInfo and wraps the value in an ellipsis div. The
                                // div's title attribute repeats the value, so text cut off by the
                                // column width can still be read as a hover tooltip. The same
                                // pattern repeats for the other plain-text columns below.
                                __builder2.AddComponentParameter(67, "Template", (RenderFragment<object>)((context) => (RenderTreeBuilder __builder3) => {
                                    var p = context as ExternalProcessInfo;
                                    __builder3.OpenElement(68, "div");
                                    __builder3.AddAttribute(69, "class", "grid-cell-ellipsis");
                                    __builder3.AddAttribute(70, "title", p.ProcessId);
                                    __builder3.AddContent(71, p.ProcessId);
                                    __builder3.CloseElement();
                                }));
                                __builder2.CloseComponent();
                                break;
                            case (int)ColumnTypes.ActivityName:
                                __builder2.OpenComponent<GridColumn>(72);
                                __builder2.AddComponentParameter(73, "Field", "ActivityName");
                                __builder2.AddComponentParameter(74, "Title", (string)(L["List_ActivityName"]));
                                // ActivityName can be neither filtered nor sorted, so it never
                                // appears in the sort or filter state sent to ReadItems.
                                __builder2.AddComponentParameter(75, "Filterable", false);
                                __builder2.AddComponentParameter(76, "Sortable", false);
                                __builder2.AddComponentParameter(77, "Template", (RenderFragment<object>)((context) => (RenderTreeBuilder __builder3) => {
                                    var p = context as ExternalProcessInfo;
                                    __builder3.OpenElement(78, "div");
                                    __builder3.AddAttribute(79, "class", "grid-cell-ellipsis");
                                    __builder3.AddAttribute(80, "title", p.ActivityName);
                                    __builder3.AddContent(81, p.ActivityName);
                                    __builder3.CloseElement();
                                }));
                                __builder2.CloseComponent();
                                break;
                            case (int)ColumnTypes.ProcessTag1:
                                __builder2.OpenComponent<GridColumn>(82);
                                __builder2.AddComponentParameter(83, "Field", "ProcessTag1");
                                // Header text for the ProcessTag columns and ProcessTagDesc comes
                                // from the ProcessTags configuration section, not from the
                                // localizer, and is read again on each render. When a key is
                                // absent, GetSection(...).Value is null and the column gets no
                                // configured title.
                                __builder2.AddComponentParameter(84, "Title", (string)(Configuration.GetSection("ProcessTags:ProcessTag1").Value));
                                __builder2.AddComponentParameter(85, "FilterMenuTemplate", (RenderFragment<FilterMenuTemplateContext>)((filterContext) => (RenderTreeBuilder __builder3) => {
                                    __builder3.OpenComponent<global::CyteNix.Shared.TextFilterMenu>(86);
                                    __builder3.AddComponentParameter(87, "FilterContext", (filterContext));
                                    __builder3.CloseComponent();
                                }));
                                __builder2.AddComponentParameter(88, "Template", (RenderFragment<object>)((context) => (RenderTreeBuilder __builder3) => {
                                    var p = context as ExternalProcessInfo;
                                    __builder3.OpenElement(89, "div");
                                    __builder3.AddAttribute(90, "class", "grid-cell-ellipsis");
                                    __builder3.AddAttribute(91, "title", p.ProcessTag1);
                                    __builder3.AddContent(92, p.ProcessTag1);
                                    __builder3.CloseElement();
                                }));
                                __builder2.CloseComponent();
                                break;
                            case (int)ColumnTypes.ProcessTag2:
                                __builder2.OpenComponent<GridColumn>(93);
                                __builder2.AddComponentParameter(94, "Field", "ProcessTag2");
                                __builder2.AddComponentParameter(95, "Title", (string)(Configuration.GetSection("ProcessTags:ProcessTag2").Value));
                                __builder2.AddComponentParameter(96, "FilterMenuTemplate", (RenderFragment<FilterMenuTemplateContext>)((filterContext) => (RenderTreeBuilder __builder3) => {
                                    __builder3.OpenComponent<global::CyteNix.Shared.TextFilterMenu>(97);
                                    __builder3.AddComponentParameter(98, "FilterContext", (filterContext));
                                    __builder3.CloseComponent();
                                }));
                                __builder2.AddComponentParameter(99, "Template", (RenderFragment<object>)((context) => (RenderTreeBuilder __builder3) => {
                                    var p = context as ExternalProcessInfo;
                                    __builder3.OpenElement(100, "div");
                                    __builder3.AddAttribute(101, "class", "grid-cell-ellipsis");
                                    __builder3.AddAttribute(102, "title", p.ProcessTag2);
                                    __builder3.AddContent(103, p.ProcessTag2);
                                    __builder3.CloseElement();
                                }));
                                __builder2.CloseComponent();
                                break;
                            case (int)ColumnTypes.ProcessTag3:
                                __builder2.OpenComponent<GridColumn>(104);
                                __builder2.AddComponentParameter(105, "Field", "ProcessTag3");
                                __builder2.AddComponentParameter(106, "Title", (string)(Configuration.GetSection("ProcessTags:ProcessTag3").Value));
                                __builder2.AddComponentParameter(107, "FilterMenuTemplate", (RenderFragment<FilterMenuTemplateContext>)((filterContext) => (RenderTreeBuilder __builder3) => {
                                    __builder3.OpenComponent<global::CyteNix.Shared.TextFilterMenu>(108);
                                    __builder3.AddComponentParameter(109, "FilterContext", (filterContext));
                                    __builder3.CloseComponent();
                                }));
                                __builder2.AddComponentParameter(110, "Template", (RenderFragment<object>)((context) => (RenderTreeBuilder __builder3) => {
                                    var p = context as ExternalProcessInfo;
                                    __builder3.OpenElement(111, "div");
                                    __builder3.AddAttribute(112, "class", "grid-cell-ellipsis");
                                    __builder3.AddAttribute(113, "title", p.ProcessTag3);
                                    __builder3.AddContent(114, p.ProcessTag3);
                                    __builder3.CloseElement();
                                }));
                                __builder2.CloseComponent();
                                break;
                            case (int)ColumnTypes.ProcessTag4:
                                __builder2.OpenComponent<GridColumn>(115);
                                __builder2.AddComponentParameter(116, "Field", "ProcessTag4");
                                __builder2.AddComponentParameter(117, "Title", (string)(Configuration.GetSection("ProcessTags:ProcessTag4").Value));
                                __builder2.AddComponentParameter(118, "FilterMenuTemplate", (RenderFragment<FilterMenuTemplateContext>)((filterContext) => (RenderTreeBuilder __builder3) => {
                                    __builder3.OpenComponent<global::CyteNix.Shared.TextFilterMenu>(119);
                                    __builder3.AddComponentParameter(120, "FilterContext", (filterContext));
                                    __builder3.CloseComponent();
                                }));
                                __builder2.AddComponentParameter(121, "Template", (RenderFragment<object>)((context) => (RenderTreeBuilder __builder3) => {
                                    var p = context as ExternalProcessInfo;
                                    __builder3.OpenElement(122, "div");
                                    __builder3.AddAttribute(123, "class", "grid-cell-ellipsis");
                                    __builder3.AddAttribute(124, "title", p.ProcessTag4);
                                    __builder3.AddContent(125, p.ProcessTag4);
                                    __builder3.CloseElement();
                                }));
                                __builder2.CloseComponent();
                                break;
                            case (int)ColumnTypes.ProcessTag5:
                                __builder2.OpenComponent<GridColumn>(126);
                                __builder2.AddComponentParameter(127, "Field", "ProcessTag5");
                                __builder2.AddComponentParameter(128, "Title", (string)(Configuration.GetSection("ProcessTags:ProcessTag5").Value));
                                // ProcessTag5 is the only tag column given a fixed width;
                                // ProcessTag1 to ProcessTag4 set no Width at all.
                                __builder2.AddComponentParameter(129, "Width", "100px");
                                __builder2.AddComponentParameter(130, "FilterMenuTemplate", (RenderFragment<FilterMenuTemplateContext>)((filterContext) => (RenderTreeBuilder __builder3) => {
                                    __builder3.OpenComponent<global::CyteNix.Shared.TextFilterMenu>(131);
                                    __builder3.AddComponentParameter(132, "FilterContext", (filterContext));
                                    __builder3.CloseComponent();
                                }));
                                __builder2.AddComponentParameter(133, "Template", (RenderFragment<object>)((context) => (RenderTreeBuilder __builder3) => {
                                    var p = context as ExternalProcessInfo;
                                    __builder3.OpenElement(134, "div");
                                    __builder3.AddAttribute(135, "class", "grid-cell-ellipsis");
                                    __builder3.AddAttribute(136, "title", p.ProcessTag5);
                                    __builder3.AddContent(137, p.ProcessTag5);
                                    __builder3.CloseElement();
                                }));
                                __builder2.CloseComponent();
                                break;
                            case (int)ColumnTypes.Note:
                                __builder2.OpenComponent<GridColumn>(138);
                                // The Note column binds to ExternalProcessNote, so sort and filter
                                // requests use that property name even though the header shows the
                                // List_Note text.
                                __builder2.AddComponentParameter(139, "Field", "ExternalProcessNote");
                                __builder2.AddComponentParameter(140, "Title", (string)(L["List_Note"]));
                                __builder2.AddComponentParameter(141, "Width", "auto");
                                __builder2.AddComponentParameter(142, "FilterMenuTemplate", (RenderFragment<FilterMenuTemplateContext>)((filterContext) => (RenderTreeBuilder __builder3) => {
                                    __builder3.OpenComponent<global::CyteNix.Shared.TextFilterMenu>(143);
                                    __builder3.AddComponentParameter(144, "FilterContext", (filterContext));
                                    __builder3.CloseComponent();
                                }));
                                __builder2.AddComponentParameter(145, "Template", (RenderFragment<object>)((context) => (RenderTreeBuilder __builder3) => {
                                    var p = context as ExternalProcessInfo;
                                    __builder3.OpenElement(146, "div");
                                    __builder3.AddAttribute(147, "class", "grid-cell-ellipsis");
                                    __builder3.AddAttribute(148, "title", p.ExternalProcessNote);
                                    __builder3.AddContent(149, p.ExternalProcessNote);
                                    __builder3.CloseElement();
                                }));
                                __builder2.CloseComponent();
                                break;
                            case (int)ColumnTypes.Account:
                                __builder2.OpenComponent<GridColumn>(150);
                                __builder2.AddComponentParameter(151, "Field", "Account");
                                __builder2.AddComponentParameter(152, "Title", (string)(L["Account"]));
                                __builder2.AddComponentParameter(153, "FilterMenuTemplate", (RenderFragment<FilterMenuTemplateContext>)((filterContext) => (RenderTreeBuilder __builder3) => {
                                    __builder3.OpenComponent<global::CyteNix.Shared.TextFilterMenu>(154);
                                    __builder3.AddComponentParameter(155, "FilterContext", (filterContext));
                                    __builder3.CloseComponent();
                                }));
                                __builder2.AddComponentParameter(156, "Template", (RenderFragment<object>)((context) => (RenderTreeBuilder __builder3) => {
                                    var p = context as ExternalProcessInfo;
                                    __builder3.OpenElement(157, "div");
                                    __builder3.AddAttribute(158, "class", "grid-cell-ellipsis");
                                    __builder3.AddAttribute(159, "title", p.Account);
                                    __builder3.AddContent(160, p.Account);
                                    __builder3.CloseElement();
                                }));
                                __builder2.CloseComponent();
                                break;
                            case (int)ColumnTypes.Workflow:
                                __builder2.OpenComponent<GridColumn>(161);
                                __builder2.AddComponentParameter(162, "Field", "Workflow");
                                __builder2.AddComponentParameter(163, "Title", (string)(L["Workflow"]));
                                __builder2.AddComponentParameter(164, "Width", "auto");
                                __builder2.AddComponentParameter(165, "FilterMenuTemplate", (RenderFragment<FilterMenuTemplateContext>)((filterContext) => (RenderTreeBuilder __builder3) => {
                                    __builder3.OpenComponent<global::CyteNix.Shared.TextFilterMenu>(166);
                                    __builder3.AddComponentParameter(167, "FilterContext", (filterContext));
                                    __builder3.CloseComponent();
                                }));
                                __builder2.AddComponentParameter(168, "Template", (RenderFragment<object>)((context) => (RenderTreeBuilder __builder3) => {
                                    var p = context as ExternalProcessInfo;
                                    __builder3.OpenElement(169, "div");
                                    __builder3.AddAttribute(170, "class", "grid-cell-ellipsis");
                                    __builder3.AddAttribute(171, "title", p.Workflow);
                                    __builder3.AddContent(172, p.Workflow);
                                    __builder3.CloseElement();
                                }));
                                __builder2.CloseComponent();
                                break;
                            case (int)ColumnTypes.UserCreation:
                                __builder2.OpenComponent<GridColumn>(173);
                                // The header uses the List_User key, while sorting and filtering
                                // use the UserCreation property.
                                __builder2.AddComponentParameter(174, "Field", "UserCreation");
                                __builder2.AddComponentParameter(175, "Title", (string)(L["List_User"]));
                                __builder2.AddComponentParameter(176, "Width", "auto");
                                __builder2.AddComponentParameter(177, "FilterMenuTemplate", (RenderFragment<FilterMenuTemplateContext>)((filterContext) => (RenderTreeBuilder __builder3) => {
                                    __builder3.OpenComponent<global::CyteNix.Shared.TextFilterMenu>(178);
                                    __builder3.AddComponentParameter(179, "FilterContext", (filterContext));
                                    __builder3.CloseComponent();
                                }));
                                __builder2.AddComponentParameter(180, "Template", (RenderFragment<object>)((context) => (RenderTreeBuilder __builder3) => {
                                    var p = context as ExternalProcessInfo;
                                    __builder3.OpenElement(181, "div");
                                    __builder3.AddAttribute(182, "class", "grid-cell-ellipsis");
                                    __builder3.AddAttribute(183, "title", p.UserCreation);
                                    __builder3.AddContent(184, p.UserCreation);
                                    __builder3.CloseElement();
                                }));
                                __builder2.CloseComponent();
                                break;
                            case (int)ColumnTypes.Priority:
                                __builder2.OpenComponent<GridColumn>(185);
                                __builder2.AddComponentParameter(186, "Field", "Priority");
                                __builder2.AddComponentParameter(187, "Title", (string)(L["List_Priority"]));
                                __builder2.AddComponentParameter(188, "Width", "80px");
                                // Priority can be sorted but has no filter menu. The title
                                // attribute takes the value's ToString text, while AddContent
                                // renders the same value as cell content.
                                __builder2.AddComponentParameter(189, "Filterable", false);
                                __builder2.AddComponentParameter(190, "Template", (RenderFragment<object>)((context) => (RenderTreeBuilder __builder3) => {
                                    var p = context as ExternalProcessInfo;
                                    __builder3.OpenElement(191, "div");
                                    __builder3.AddAttribute(192, "class", "grid-cell-ellipsis");
                                    __builder3.AddAttribute(193, "title", p.Priority.ToString());
                                    __builder3.AddContent(194, p.Priority);
                                    __builder3.CloseElement();
                                }));
                                __builder2.CloseComponent();
                                break;
                            case (int)ColumnTypes.DocumentCount:
                                __builder2.OpenComponent<GridColumn>(195);
                                __builder2.AddComponentParameter(196, "Field", "DocumentCountString");
                                __builder2.AddComponentParameter(197, "Title", (string)(L["List_NbrDocs"]));
                                __builder2.AddComponentParameter(198, "Width", "80px");
                                // DocumentCountString is excluded from both filtering and sorting,
                                // so no request to ReadItems sorts or filters on it.
                                __builder2.AddComponentParameter(199, "Filterable", false);
                                __builder2.AddComponentParameter(200, "Sortable", false);
                                __builder2.AddComponentParameter(201, "Template", (RenderFragment<object>)((context) => (RenderTreeBuilder __builder3) => {
                                    var p = context as ExternalProcessInfo;
                                    __builder3.OpenElement(202, "div");
                                    __builder3.AddAttribute(203, "class", "grid-cell-ellipsis");
                                    __builder3.AddAttribute(204, "title", p.DocumentCountString);
                                    __builder3.AddContent(205, p.DocumentCountString);
                                    __builder3.CloseElement();
                                }));
                                __builder2.CloseComponent();
                                break;
                            case (int)ColumnTypes.ProcessTagDesc:
                                __builder2.OpenComponent<GridColumn>(206);
                                __builder2.AddComponentParameter(207, "Field", "ProcessTagDescription");
                                // Header text for this column comes from the
                                // ProcessTags:ProcessTagDesc configuration key, with the same null
                                // result when the key is missing.
                                __builder2.AddComponentParameter(208, "Title", (string)(Configuration.GetSection("ProcessTags:ProcessTagDesc").Value));
                                __builder2.AddComponentParameter(209, "Width", "auto");
                                __builder2.AddComponentParameter(210, "FilterMenuTemplate", (RenderFragment<FilterMenuTemplateContext>)((filterContext) => (RenderTreeBuilder __builder3) => {
                                    __builder3.OpenComponent<global::CyteNix.Shared.TextFilterMenu>(211);
                                    __builder3.AddComponentParameter(212, "FilterContext", (filterContext));
                                    __builder3.CloseComponent();
                                }));
                                __builder2.AddComponentParameter(213, "Template", (RenderFragment<object>)((context) => (RenderTreeBuilder __builder3) => {
                                    var p = context as ExternalProcessInfo;
                                    __builder3.OpenElement(214, "div");
                                    __builder3.AddAttribute(215, "class", "grid-cell-ellipsis");
                                    __builder3.AddAttribute(216, "title", p.ProcessTagDescription);
                                    __builder3.AddContent(217, p.ProcessTagDescription);
                                    __builder3.CloseElement();
                                }));
                                __builder2.CloseComponent();
                                break;
                            case (int)ColumnTypes.ImportObjectType:
                                __builder2.OpenComponent<GridColumn>(218);
                                __builder2.AddComponentParameter(219, "Field", "ImportObjectType");
                                __builder2.AddComponentParameter(220, "Title", (string)(L["List_ObjectType"]));
                                __builder2.AddComponentParameter(221, "Width", "100px");
                                // ImportObjectType can be sorted but not filtered.
                                __builder2.AddComponentParameter(222, "Filterable", false);
                                __builder2.AddComponentParameter(223, "Template", (RenderFragment<object>)((context) => (RenderTreeBuilder __builder3) => {
                                    var p = context as ExternalProcessInfo;
                                    __builder3.OpenElement(224, "div");
                                    __builder3.AddAttribute(225, "class", "grid-cell-ellipsis");
                                    __builder3.AddAttribute(226, "title", p.ImportObjectType);
                                    __builder3.AddContent(227, p.ImportObjectType);
                                    __builder3.CloseElement();
                                }));
                                __builder2.CloseComponent();
                                break;
                            case (int)ColumnTypes.DateCreated:
                                __builder2.OpenComponent<GridColumn>(228);
                                __builder2.AddComponentParameter(229, "Field", "DateCreated");
                                __builder2.AddComponentParameter(230, "Title", (string)(L["List_CreationDate"]));
                                // DisplayFormat and the template's ToString use the same pattern,
                                // so the grid's formatted value and the drawn cell agree. In .NET
                                // custom format strings the slash stands for the current culture's
                                // date separator, so the output follows the current culture.
                                __builder2.AddComponentParameter(231, "DisplayFormat", "{0:dd/MM/yyyy}");
                                __builder2.AddComponentParameter(232, "Width", "auto");
                                __builder2.AddComponentParameter(233, "FilterMenuTemplate", (RenderFragment<FilterMenuTemplateContext>)((filterContext) => (RenderTreeBuilder __builder3) => {
                                    // This column uses DateFilterMenu rather than the text menu,
                                    // because it holds a date value rather than text.
                                    __builder3.OpenComponent<global::CyteNix.Shared.DateFilterMenu>(234);
                                    __builder3.AddComponentParameter(235, "FilterContext", (filterContext));
                                    __builder3.CloseComponent();
                                }));
                                __builder2.AddComponentParameter(236, "Template", (RenderFragment<object>)((context) => (RenderTreeBuilder __builder3) => {
                                    var p = context as ExternalProcessInfo;
                                    var displayValue = p.DateCreated.ToString("dd/MM/yyyy");
                                    __builder3.OpenElement(237, "div");
                                    __builder3.AddAttribute(238, "class", "grid-cell-ellipsis");
                                    __builder3.AddAttribute(239, "title", displayValue);
                                    __builder3.AddContent(240, displayValue);
                                    __builder3.CloseElement();
                                }));
                                __builder2.CloseComponent();
                                break;
                            case (int)ColumnTypes.TypeString:
                                __builder2.OpenComponent<GridColumn>(241);
                                __builder2.AddComponentParameter(242, "Field", "TypeString");
                                __builder2.AddComponentParameter(243, "Title", (string)(L["List_TypeString"]));
                                __builder2.AddComponentParameter(244, "Width", "80px");
                                // TypeString can be sorted but has no filter menu.
                                __builder2.AddComponentParameter(245, "Filterable", false);
                                __builder2.AddComponentParameter(246, "Template", (RenderFragment<object>)((context) => (RenderTreeBuilder __builder3) => {
                                    var p = context as ExternalProcessInfo;
                                    __builder3.OpenElement(247, "div");
                                    __builder3.AddAttribute(248, "class", "grid-cell-ellipsis");
                                    __builder3.AddAttribute(249, "title", p.TypeString);
                                    __builder3.AddContent(250, p.TypeString);
                                    __builder3.CloseElement();
                                }));
                                __builder2.CloseComponent();
                                break;
                            case (int)ColumnTypes.ActivityState:
                                __builder2.OpenComponent<GridColumn>(251);
                                // Sorting and filtering use ActivityStateString. The cell instead
                                // shows ActivityStateTranslated in upper case and takes its style
                                // and buttons from other row properties.
                                __builder2.AddComponentParameter(252, "Field", "ActivityStateString");
                                __builder2.AddComponentParameter(253, "Title", (string)(L["List_ActivityState"]));
                                __builder2.AddComponentParameter(254, "Width", "220px");
                                __builder2.AddComponentParameter(255, "FilterMenuTemplate", (RenderFragment<FilterMenuTemplateContext>)((filterContext) => (RenderTreeBuilder __builder3) => {
                                    // The filter offers a fixed set of choices from
                                    // StatusFilterOptions through SelectFilterMenu, rather than
                                    // free text entry.
                                    __builder3.OpenComponent<global::CyteNix.Shared.SelectFilterMenu>(256);
                                    __builder3.AddComponentParameter(257, "FilterContext", (filterContext));
                                    __builder3.AddComponentParameter(258, "Options", (StatusFilterOptions));
                                    __builder3.CloseComponent();
                                }));
                                // For each row, picks a CSS modifier for the state badge and
                                // decides whether a Process or Download button appears. The checks
                                // run in priority order. A downloadable row wins over everything
                                // else. Otherwise, a row whose ProcessState is not Wa_te_werken
                                // gets only the error or neutral style. Only rows in Wa_te_werken
                                // can become processable. Because the downloadable branch excludes
                                // the others, processable and downloadable are never both true.
                                __builder2.AddComponentParameter(259, "Template", (RenderFragment<object>)((context) => (RenderTreeBuilder __builder3) => {
                                    var p = context as ExternalProcessInfo;
                                    string activityStateClass = "";
                                    bool processable = false;
                                    bool downloadable = false;

                                    // Only a true value counts. False, or null if the property is
                                    // nullable, falls through to the process-state checks.
                                    if (p.IsDownloadable == true)
                                    {
                                        activityStateClass = "stateoverviewcompleted";
                                        downloadable = true;
                                    }
                                    else if (p.ProcessState != ProcessStates.Wa_te_werken)
                                    {
                                        if (p.ActivityState == ActivityStates.Error)
                                        {
                                            activityStateClass = "stateoverviewerror";
                                        }
                                        else
                                        {
                                            activityStateClass = "stateoverviewother";
                                        }
                                    }
                                    else
                                    {
                                        // For rows in Wa_te_werken, the activity state picks the
                                        // style. For example, Suspended_by_user with
                                        // CanUserProcess true gives stateoverviewsuspended and
                                        // sets processable. The same state with CanUserProcess
                                        // false gives stateoverviewother and no button.
                                        switch (p.ActivityState)
                                        {
                                            case ActivityStates.No_state:
                                                // No_state becomes processable only when
                                                // CanUserProcess is true. Otherwise the row shows
                                                // the neutral style and no button.
                                                if (p.CanUserProcess == true)
                                                {
                                                    activityStateClass = "stateoverviewprocessable";
                                                    processable = true;
                                                }
                                                else
                                                {
                                                    activityStateClass = "stateoverviewother";
                                                }
                                                break;

                                            case ActivityStates.Suspended_by_user:
                                                if (p.CanUserProcess == true)
                                                {
                                                    activityStateClass = "stateoverviewsuspended";
                                                    processable = true;
                                                }
                                                else
                                                {
                                                    activityStateClass = "stateoverviewother";
                                                }
                                                break;

                                            // Error rows in Wa_te_werken get the error style and
                                            // no button, whatever CanUserProcess is.
                                            case ActivityStates.Error:
                                                activityStateClass = "stateoverviewerror";
                                                break;

                                            // Any other activity state falls back to the neutral
                                            // style with no button.
                                            default:
                                                activityStateClass = "stateoverviewother";
                                                break;
                                        }
                                    }

                                    __builder3.OpenElement(260, "div");
                                    // inline-flex keeps the badge and any action button on one
                                    // line inside the cell.
                                    __builder3.AddAttribute(261, "style", "display:inline-flex;");
                                    __builder3.OpenElement(262, "div");
                                    // The badge always has the class stateoverview plus the chosen
                                    // modifier. Every branch above assigns a modifier, so it is
                                    // never left empty; an error row, for example, gets
                                    // stateoverview stateoverviewerror.
                                    __builder3.AddAttribute(263, "class", "stateoverview " + (activityStateClass));
                                    // The badge text is the translated state, upper-cased with the
                                    // current culture's casing rules.
                                    __builder3.AddContent(264, p.ActivityStateTranslated.ToUpper());
                                    __builder3.CloseElement();
                                    // processable is set only in the No_state and
                                    // Suspended_by_user branches, so the inner test only has to
                                    // tell those two apart. No_state gets the ready icon; any
                                    // other row reaching here is Suspended_by_user and gets the
                                    // suspended icon. Both buttons pass the same row to LoadBatch.
                                    if (processable)
                                    {
                                        if (p.ActivityState == ActivityStates.No_state)
                                        {
                                            __builder3.OpenElement(265, "button");
                                            __builder3.AddAttribute(266, "class", "iconbutton");
                                            __builder3.AddAttribute(267, "title", (string)(L["Process"]));
                                            // The lambda captures this row's p, so each button
                                            // acts on its own row even though one template serves
                                            // every row.
                                            __builder3.AddAttribute(268, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadBatch(p)));
                                            __builder3.AddMarkupContent(269, "<svg class=\"icon\"><use xlink:href=\"#icon-batchprocessready\"></use></svg>");
                                            __builder3.CloseElement();
                                        }
                                        else
                                        {
                                            __builder3.OpenElement(270, "button");
                                            __builder3.AddAttribute(271, "class", "iconbutton");
                                            __builder3.AddAttribute(272, "title", (string)(L["Process"]));
                                            __builder3.AddAttribute(273, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadBatch(p)));
                                            __builder3.AddMarkupContent(274, "<svg class=\"icon\"><use xlink:href=\"#icon-batchprocesssuspended\"></use></svg>");
                                            __builder3.CloseElement();
                                        }
                                    }
                                    // Only rows that took the IsDownloadable branch get here; the
                                    // button passes the row to DownloadBatchResult.
                                    if (downloadable)
                                    {
                                        __builder3.OpenElement(275, "button");
                                        __builder3.AddAttribute(276, "class", "iconbutton");
                                        __builder3.AddAttribute(277, "title", (string)(L["Download"]));
                                        __builder3.AddAttribute(278, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DownloadBatchResult(p)));
                                        __builder3.AddMarkupContent(279, "<svg class=\"icon\"><use xlink:href=\"#icon-batchdownload\"></use></svg>");
                                        __builder3.CloseElement();
                                    }
                                    // Closes the inline-flex container that holds the badge and
                                    // buttons.
                                    __builder3.CloseElement();
                                }));
                                __builder2.CloseComponent();
                                break;
                        }
                    }
                }));
                // After the grid renders, stores its instance in theGridReference so other members
                // can call into the grid. It is not assigned on renders where ViewModel is null,
                // because the grid is not rendered then.
                __builder.AddComponentReferenceCapture(280, (__value) => {
                    theGridReference = (TelerikGrid<ExternalProcessInfo>)__value;
                });
                __builder.CloseComponent();
            }
            // Closes the outermost content div opened at the start of the method.
            __builder.CloseElement();
        }
        #pragma warning restore 1998
        /// <summary>
        /// Set by dependency injection after the component is constructed, so it is available from
        /// initialisation onward, not in a constructor.
        /// </summary>
        [Inject] private AuthenticationStateProvider AuthenticationStateProvider { get; set; }
        /// <summary>
        /// Localizer scoped to the Index type. It resolves every fixed label on the page, including
        /// the title, search placeholder, button texts, most column headers and the Process and
        /// Download button titles.
        /// </summary>
        [Inject] private IStringLocalizer<Index> L { get; set; }
    }
}
