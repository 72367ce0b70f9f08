/*
 * Shows the process monitor page at /monitorList: a toolbar with search, column chooser and
 * refresh, a paged, sortable and filterable grid of ExternalProcessInfo rows, a process history
 * dialog and a row context menu. State and handlers come from the MonitorListModel base. The grid
 * pulls its rows through ReadItems. The search text lives on ViewModel. Row selection goes to
 * ViewModel.OnSelect. Page number and page size bind two-way to CurrentPage and PageSize. The
 * Columns list decides which grid columns appear and in what order. The search box, column chooser
 * and grid render only while ViewModel is non-null, so the page can draw its frame before the view
 * model is ready.
 */
#pragma warning disable 1591

namespace CyteNix.Pages {
    using System;
    using System.Runtime.CompilerServices;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Authorization;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.Localization;
    using CECommon;
    using CECommon.Structures;
    using Serilog;
    using Telerik.Blazor.Components;
    using Telerik.DataSource;
    using CyteNix.Data.Monitor;
    using CyteNix.Pages.Monitor;
    using CyteNix.Shared;
    using System.Threading;
    using Microsoft.AspNetCore.Authorization;
    
    /// <summary>
    /// Both attributes apply, and ASP.NET Core requires every one of them to pass: the user must be
    /// authenticated and must also satisfy the AppMonitor policy. Blazor route matching ignores
    /// case, so the submenu link to /monitorlist reaches this route.
    /// </summary>
    [Microsoft.AspNetCore.Authorization.AuthorizeAttribute()]
    [Microsoft.AspNetCore.Authorization.AuthorizeAttribute(Policy="AppMonitor")]
    [Microsoft.AspNetCore.Components.RouteAttribute("/monitorList")]
    public class MonitorList : CyteNix.Pages.MonitorListModel {
        
        /// <summary>
        /// Builds the whole page on every render. The integer passed first to each builder call is
        /// a sequence number that the diffing uses to match frames between renders. Each number
        /// must stay fixed and unique for its call site, so keep existing numbers when editing and
        /// give any new call its own number. Every Open call needs a matching Close in the same
        /// order, or the tree is malformed.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
            // Outermost wrapper for the page, closed only after the dialog and context menu at the
            // end of the method. The 66px top padding keeps the content below whatever sits above
            // it.
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "content");
            __builder.AddAttribute(2, "style", "padding-top: 66px;");
            // A zero-size, hidden SVG that defines the icon-refresh symbol used later by the
            // refresh button through a use reference. It also links the page's two stylesheets.
            // Because this is static markup, it is emitted as one frame and never diffed piece by
            // piece.
            __builder.AddMarkupContent(3, "<svg aria-hidden=\"true\" style=\"position: absolute; width: 0; height: 0; overflow:" +
" hidden;\" version=\"1.1\" xmlns=\"http://www.w3.org/2000/svg\" xmlns:xlink=\"http://www.w3.org/1999/xl" +
"ink\"><defs><symbol id=\"icon-refresh\" viewBox=\"0 0 24 24\"><path d=\"M0 0h24v24H0z\" fill=\"none\"></path" +
">\r\n                <path d=\"M17.65 6.35A7.958 7.958 0 0 0 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73" +
" 0 6.84-2.55 7.73-6h-2.08A5.99 5.99 0 0 1 12 18c-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22" +
" 1.78L13 11h7V4l-2.35 2.35z\"></path></symbol></defs></svg>                      \r\n\r\n    <link rel" +
"=\"stylesheet\" type=\"text/css\" href=\"css/Monitor.css\">\r\n    <link rel=\"stylesheet\" type=\"text/css\" href" +
"=\"css/GridControls.css\">\r\n\r\n            ");
            // Sub navigation bar. The first entry is marked active because it links to this page.
            __builder.OpenElement(4, "nav");
            __builder.AddAttribute(5, "class", "submenu");
            __builder.AddAttribute(6, "aria-label", "Sub navigation");
            __builder.OpenElement(7, "ul");
            __builder.OpenElement(8, "li");
            __builder.AddAttribute(9, "class", "active");
            __builder.OpenElement(10, "a");
            __builder.AddAttribute(11, "href", "/monitorlist");
            // Text comes from the injected localizer L, so the label follows the resource for the
            // current UI culture.
            __builder.AddContent(12, L["Monitor_Title"]);
            // Closes the anchor, then the list item.
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(13, "                    \r\n                    ");
            // The logging link is wrapped in an AuthorizeView with the AppAdmin policy. Users who
            // pass the page policy but not this one see no list item at all here, not a disabled
            // one.
            __builder.OpenComponent<Microsoft.AspNetCore.Components.Authorization.AuthorizeView>(14);
            __builder.AddComponentParameter(15, "Policy", "AppAdmin");
            __builder.AddAttribute(16, "ChildContent", ((Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Authorization.AuthenticationState>)((context) => (__builder2) => {
                __builder2.OpenElement(17, "li");
                __builder2.OpenElement(18, "a");
                __builder2.AddAttribute(19, "href", "/monitorlog");
                __builder2.AddContent(20, L["Logging_Title"]);
                __builder2.CloseElement();
                __builder2.CloseElement();
            })));
            __builder.CloseComponent();
            __builder.AddMarkupContent(21, "\r\n\r\n                    ");
            __builder.OpenElement(22, "li");
            __builder.AddAttribute(23, "class", "right");
            __builder.OpenElement(24, "a");
            __builder.AddAttribute(25, "class", "btn iconbutton");
            // The help link target comes from GetHelpfileLocation with fixed arguments, so it does
            // not change with the user's culture. target _blank opens it in a new tab.
            __builder.AddAttribute(26, "href", GetHelpfileLocation("monitor", "nl"));
            __builder.AddAttribute(27, "target", "_blank");
            __builder.AddAttribute(28, "title", "help");
            __builder.AddMarkupContent(29, "<svg class=\"icon\"><use xlink:href=\"#icon-help\"></use></svg>");
            __builder.CloseElement();
            __builder.CloseElement();
            // Closes the list, then the nav element.
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(30, "\r\n\r\n            ");
            // Toolbar row with three parts: a title, the search box, and a third part with the
            // column chooser and refresh button.
            __builder.OpenElement(31, "div");
            __builder.AddAttribute(32, "class", "outer");
            __builder.OpenElement(33, "div");
            __builder.AddAttribute(34, "class", "first title");
            __builder.AddContent(35, L["Monitor_Title"]);
            __builder.CloseElement();
            // The search box reads and writes ViewModel.SearchText, so it is skipped while
            // ViewModel is null to avoid dereferencing it.
            if (ViewModel is not null) {
                __builder.OpenElement(36, "div");
                __builder.AddAttribute(37, "class", "second search");
                // The keydown handler sits on the wrapping div, so key presses inside the text box
                // bubble up to SearchKeyDown. Because the callback is created with this as
                // receiver, the page re-renders after each handled key.
                __builder.AddAttribute(38, "onkeydown", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(this, (e) => {
                    SearchKeyDown(e);
                }));
                __builder.OpenComponent<Telerik.Blazor.Components.TelerikTextBox>(39);
                __builder.AddComponentParameter(40, "Placeholder", ((string)(L["Search"])));
                __builder.AddComponentParameter(41, "Class", "searchbox");
                __builder.AddComponentParameter(42, "Value", ((string)(ViewModel.SearchText)));
                // Two-way binding: each change from the text box is written straight into
                // ViewModel.SearchText. ValueExpression names the same property, so the component
                // can identify the bound field.
                __builder.AddComponentParameter(43, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => ViewModel.SearchText = __value, ViewModel.SearchText)));
                __builder.AddComponentParameter(44, "ValueExpression", ((System.Linq.Expressions.Expression<System.Func<string>>)(() => ViewModel.SearchText)));
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            // The third toolbar part always renders. Only the column chooser inside it depends on
            // ViewModel.
            __builder.OpenElement(45, "div");
            __builder.AddAttribute(46, "class", "third");
            if (ViewModel is not null) {
                // The column chooser works with integer column ids. AvailableColumns lists the
                // options. SelectedColumns is the current Columns list, whose values map to the
                // switch cases in GridColumns below. Apply hands back a new id list to
                // ApplyUserColumnsAsync, and reset calls ResetUserColumnsAsync. GridId monitor
                // keys this grid's choice.
                __builder.OpenComponent<CyteNix.Shared.GridColumnChooser>(47);
                __builder.AddComponentParameter(48, "GridId", "monitor");
                __builder.AddComponentParameter(49, "AvailableColumns", ((System.Collections.Generic.List<CyteNix.Shared.GridColumnOption>)(GetAvailableColumns())));
                __builder.AddComponentParameter(50, "SelectedColumns", ((System.Collections.Generic.List<int>)(Columns)));
                __builder.AddComponentParameter(51, "OnApply", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Collections.Generic.List<int>>(this, ApplyUserColumnsAsync));
                __builder.AddComponentParameter(52, "OnReset", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, ResetUserColumnsAsync));
                __builder.CloseComponent();
            }
            __builder.OpenElement(53, "button");
            __builder.AddAttribute(54, "class", "btn btnprimary");
            // Refresh renders even when ViewModel is null. Clicking it calls RefreshCollection
            // with the mouse event.
            __builder.AddAttribute(55, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, RefreshCollection));
            __builder.AddMarkupContent(56, "<svg class=\"icon\"><use xlink:href=\"#icon-refresh\"></use></svg>\r\n                        ");
            __builder.OpenElement(57, "span");
            __builder.AddContent(58, L["Button_Refresh"]);
            __builder.CloseElement();
            // Closes the button, the third toolbar part and then the toolbar row.
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(59, "\r\n\r\n            ");
            // Container for the grid. It stays empty while ViewModel is null.
            __builder.OpenElement(60, "div");
            if (ViewModel is not null) {
                // The grid gets no Data parameter. Every page, sort and filter change raises
                // OnRead, and ReadItems must fill the read arguments with the rows and total for
                // the requested state. The height subtracts 258px from the viewport so the grid
                // fills the rest of the screen below the toolbar.
                __builder.OpenComponent<Telerik.Blazor.Components.TelerikGrid<CECommon.Structures.ExternalProcessInfo>>(61);
                __builder.AddComponentParameter(62, "OnRead", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Telerik.Blazor.Components.GridReadEventArgs>(this, ReadItems));
                __builder.AddComponentParameter(63, "Height", "calc(100vh - 258px)");
                __builder.AddComponentParameter(64, "Class", "bottomBorder usergrid filtergrid");
                // Multiple selection is controlled by the view model. The grid shows whatever
                // ViewModel.SelectedItems yields, and each user change is passed to
                // ViewModel.OnSelect, so selection sticks only if OnSelect updates that
                // collection.
                __builder.AddComponentParameter(65, "SelectionMode", Telerik.Blazor.GridSelectionMode.Multiple);
                // A right-click on a row goes to OnContextMenu. The menu it belongs to is the
                // TelerikContextMenu created at the end of this method.
                __builder.AddComponentParameter(66, "OnRowContextMenu", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Telerik.Blazor.Components.GridRowClickEventArgs>(this, OnContextMenu));
                __builder.AddComponentParameter(67, "SelectedItems", ((System.Collections.Generic.IEnumerable<CECommon.Structures.ExternalProcessInfo>)(ViewModel.SelectedItems)));
                // Column menus and column reordering are off. The column order comes only from the
                // Columns list.
                __builder.AddComponentParameter(68, "ShowColumnMenu", false);
                __builder.AddComponentParameter(69, "Reorderable", false);
                __builder.AddComponentParameter(70, "Navigable", true);
                __builder.AddComponentParameter(71, "Pageable", true);
                __builder.AddComponentParameter(72, "Sortable", true);
                __builder.AddComponentParameter(73, "SelectedItemsChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Collections.Generic.IEnumerable<CECommon.Structures.ExternalProcessInfo>>(this, (System.Collections.Generic.IEnumerable<CECommon.Structures.ExternalProcessInfo> l) => {
                    ViewModel.OnSelect(l);
                }));
                // FilterMenu mode gives each filterable column a popup. The FilterMenuTemplate on
                // each column below replaces its default content.
                __builder.AddComponentParameter(74, "FilterMode", Telerik.Blazor.GridFilterMode.FilterMenu);
                // Grid state events go to the base class: OnStateInit when the grid first builds
                // its state, OnGridStateChanged on each later change such as sort, filter or
                // paging.
                __builder.AddComponentParameter(75, "OnStateInit", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Telerik.Blazor.Components.GridStateEventArgs<CECommon.Structures.ExternalProcessInfo>>(this, (Telerik.Blazor.Components.GridStateEventArgs<CECommon.Structures.ExternalProcessInfo> args) => OnStateInit(args)));
                __builder.AddComponentParameter(76, "OnStateChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Telerik.Blazor.Components.GridStateEventArgs<CECommon.Structures.ExternalProcessInfo>>(this, (Telerik.Blazor.Components.GridStateEventArgs<CECommon.Structures.ExternalProcessInfo> args) => OnGridStateChanged(args)));
                // Page size and current page bind two-way, so the grid and the base class fields
                // stay in step and a re-render does not reset paging.
                __builder.AddComponentParameter(77, "PageSize", ((int)(PageSize)));
                __builder.AddComponentParameter(78, "PageSizeChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<int>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => PageSize = __value, PageSize)));
                __builder.AddComponentParameter(79, "Page", ((int)(CurrentPage)));
                __builder.AddComponentParameter(80, "PageChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<int>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => CurrentPage = __value, CurrentPage)));
                __builder.AddAttribute(81, "GridSettings", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    // Pager with numbered buttons, at most 5 shown at once. The size dropdown
                    // offers the values in PageSizes. It is a list of nullable ints, so an entry
                    // may be null.
                    __builder2.OpenComponent<Telerik.Blazor.Components.GridPagerSettings>(82);
                    __builder2.AddComponentParameter(83, "InputType", Telerik.Blazor.PagerInputType.Buttons);
                    __builder2.AddComponentParameter(84, "PageSizes", ((System.Collections.Generic.List<int?>)(PageSizes)));
                    __builder2.AddComponentParameter(85, "ButtonCount", 5);
                    __builder2.CloseComponent();
                }));
                __builder.AddAttribute(86, "GridColumns", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    // One column is emitted per id in Columns, in list order. Ids 0 to 17 each
                    // have a case. Any other id matches no case and adds nothing. An id listed
                    // twice produces the column twice. For example, Columns [15, 0] shows the
                    // creation date first, then the id.
                    foreach (int selectedColumn in Columns) {
                        var col = selectedColumn;
                    switch (col)
                    {
                    // Process id column, filtered with the shared text filter menu and fixed at
                    // 100px wide.
                    case 0:
__builder2.OpenComponent<Telerik.Blazor.Components.GridColumn>(87);
__builder2.AddComponentParameter(88, "Field", "ProcessId");
__builder2.AddComponentParameter(89, "Title", (string)(L["List_Id"]));
__builder2.AddComponentParameter(90, "Width", "100px");
__builder2.AddAttribute(91, "FilterMenuTemplate", (Microsoft.AspNetCore.Components.RenderFragment<Telerik.Blazor.Components.FilterMenuTemplateContext>)((filterContext) => (__builder3) =>
{
__builder3.OpenComponent<CyteNix.Shared.TextFilterMenu>(92);
__builder3.AddComponentParameter(93, "FilterContext", filterContext);
__builder3.CloseComponent();
}));
__builder2.AddAttribute(94, "Template", (Microsoft.AspNetCore.Components.RenderFragment<object>)((context) => (__builder3) =>
{
// Grid rows are ExternalProcessInfo, so the as cast gives the row item. Each cell repeats its text
// in the title attribute, so hovering shows the full value even when the cell is too narrow. The
// other text columns follow the same pattern.
ExternalProcessInfo details = context as ExternalProcessInfo;
__builder3.OpenElement(95, "div");
__builder3.AddAttribute(96, "class", "grid-cell-ellipsis");
__builder3.AddAttribute(97, "title", 
             details.ProcessId
);
__builder3.AddContent(98, 
                           details.ProcessId
);
__builder3.CloseElement();
}));
__builder2.CloseComponent();
break;
                        
                    // Activity name: filtering and sorting are both turned off for this column, so
                    // no filter popup or header sort applies to it.
                    case 1:
__builder2.OpenComponent<Telerik.Blazor.Components.GridColumn>(99);
__builder2.AddComponentParameter(100, "Field", "ActivityName");
__builder2.AddComponentParameter(101, "Title", (string)(L["List_Activity"]));
__builder2.AddComponentParameter(102, "Filterable", false);
__builder2.AddComponentParameter(103, "Sortable", false);
__builder2.AddAttribute(104, "Template", (Microsoft.AspNetCore.Components.RenderFragment<object>)((context) => (__builder3) =>
{
ExternalProcessInfo details = context as ExternalProcessInfo;
__builder3.OpenElement(105, "div");
__builder3.AddAttribute(106, "class", "grid-cell-ellipsis");
__builder3.AddAttribute(107, "title", 
             details.ActivityName
);
__builder3.AddContent(108, 
                           details.ActivityName
);
__builder3.CloseElement();
}));
__builder2.CloseComponent();
break;
                        
                    // Cases 2 to 6 show the five process tag fields. Their header titles are read
                    // from the ProcessTags configuration section, not from the localizer. If a key
                    // such as ProcessTags:ProcessTag1 is missing, Value is null and the header has
                    // no title text.
                    case 2:
__builder2.OpenComponent<Telerik.Blazor.Components.GridColumn>(109);
__builder2.AddComponentParameter(110, "Field", "ProcessTag1");
__builder2.AddComponentParameter(111, "Title", (string)(Configuration.GetSection("ProcessTags:ProcessTag1").Value));
__builder2.AddAttribute(112, "FilterMenuTemplate", (Microsoft.AspNetCore.Components.RenderFragment<Telerik.Blazor.Components.FilterMenuTemplateContext>)((filterContext) => (__builder3) =>
{
__builder3.OpenComponent<CyteNix.Shared.TextFilterMenu>(113);
__builder3.AddComponentParameter(114, "FilterContext", filterContext);
__builder3.CloseComponent();
}));
__builder2.AddAttribute(115, "Template", (Microsoft.AspNetCore.Components.RenderFragment<object>)((context) => (__builder3) =>
{
ExternalProcessInfo details = context as ExternalProcessInfo;
__builder3.OpenElement(116, "div");
__builder3.AddAttribute(117, "class", "grid-cell-ellipsis");
__builder3.AddAttribute(118, "title", 
             details.ProcessTag1
);
__builder3.AddContent(119, 
                           details.ProcessTag1
);
__builder3.CloseElement();
}));
__builder2.CloseComponent();
break;
                        
                    case 3:
__builder2.OpenComponent<Telerik.Blazor.Components.GridColumn>(120);
__builder2.AddComponentParameter(121, "Field", "ProcessTag2");
__builder2.AddComponentParameter(122, "Title", (string)(Configuration.GetSection("ProcessTags:ProcessTag2").Value));
__builder2.AddAttribute(123, "FilterMenuTemplate", (Microsoft.AspNetCore.Components.RenderFragment<Telerik.Blazor.Components.FilterMenuTemplateContext>)((filterContext) => (__builder3) =>
{
__builder3.OpenComponent<CyteNix.Shared.TextFilterMenu>(124);
__builder3.AddComponentParameter(125, "FilterContext", filterContext);
__builder3.CloseComponent();
}));
__builder2.AddAttribute(126, "Template", (Microsoft.AspNetCore.Components.RenderFragment<object>)((context) => (__builder3) =>
{
ExternalProcessInfo details = context as ExternalProcessInfo;
__builder3.OpenElement(127, "div");
__builder3.AddAttribute(128, "class", "grid-cell-ellipsis");
__builder3.AddAttribute(129, "title", 
             details.ProcessTag2
);
__builder3.AddContent(130, 
                           details.ProcessTag2
);
__builder3.CloseElement();
}));
__builder2.CloseComponent();
break;

                    case 4:
__builder2.OpenComponent<Telerik.Blazor.Components.GridColumn>(131);
__builder2.AddComponentParameter(132, "Field", "ProcessTag3");
__builder2.AddComponentParameter(133, "Title", (string)(Configuration.GetSection("ProcessTags:ProcessTag3").Value));
__builder2.AddAttribute(134, "FilterMenuTemplate", (Microsoft.AspNetCore.Components.RenderFragment<Telerik.Blazor.Components.FilterMenuTemplateContext>)((filterContext) => (__builder3) =>
{
__builder3.OpenComponent<CyteNix.Shared.TextFilterMenu>(135);
__builder3.AddComponentParameter(136, "FilterContext", filterContext);
__builder3.CloseComponent();
}));
__builder2.AddAttribute(137, "Template", (Microsoft.AspNetCore.Components.RenderFragment<object>)((context) => (__builder3) =>
{
ExternalProcessInfo details = context as ExternalProcessInfo;
__builder3.OpenElement(138, "div");
__builder3.AddAttribute(139, "class", "grid-cell-ellipsis");
__builder3.AddAttribute(140, "title", 
             details.ProcessTag3
);
__builder3.AddContent(141, 
                           details.ProcessTag3
);
__builder3.CloseElement();
}));
__builder2.CloseComponent();
break;
                    
                    case 5:
__builder2.OpenComponent<Telerik.Blazor.Components.GridColumn>(142);
__builder2.AddComponentParameter(143, "Field", "ProcessTag4");
__builder2.AddComponentParameter(144, "Title", (string)(Configuration.GetSection("ProcessTags:ProcessTag4").Value));
__builder2.AddAttribute(145, "FilterMenuTemplate", (Microsoft.AspNetCore.Components.RenderFragment<Telerik.Blazor.Components.FilterMenuTemplateContext>)((filterContext) => (__builder3) =>
{
__builder3.OpenComponent<CyteNix.Shared.TextFilterMenu>(146);
__builder3.AddComponentParameter(147, "FilterContext", filterContext);
__builder3.CloseComponent();
}));
__builder2.AddAttribute(148, "Template", (Microsoft.AspNetCore.Components.RenderFragment<object>)((context) => (__builder3) =>
{
ExternalProcessInfo details = context as ExternalProcessInfo;
__builder3.OpenElement(149, "div");
__builder3.AddAttribute(150, "class", "grid-cell-ellipsis");
__builder3.AddAttribute(151, "title", 
             details.ProcessTag4
);
__builder3.AddContent(152, 
                           details.ProcessTag4
);
__builder3.CloseElement();
}));
__builder2.CloseComponent();
break;

                    case 6:
__builder2.OpenComponent<Telerik.Blazor.Components.GridColumn>(153);
__builder2.AddComponentParameter(154, "Field", "ProcessTag5");
__builder2.AddComponentParameter(155, "Title", (string)(Configuration.GetSection("ProcessTags:ProcessTag5").Value));
__builder2.AddAttribute(156, "FilterMenuTemplate", (Microsoft.AspNetCore.Components.RenderFragment<Telerik.Blazor.Components.FilterMenuTemplateContext>)((filterContext) => (__builder3) =>
{
__builder3.OpenComponent<CyteNix.Shared.TextFilterMenu>(157);
__builder3.AddComponentParameter(158, "FilterContext", filterContext);
__builder3.CloseComponent();
}));
__builder2.AddAttribute(159, "Template", (Microsoft.AspNetCore.Components.RenderFragment<object>)((context) => (__builder3) =>
{
ExternalProcessInfo details = context as ExternalProcessInfo;
__builder3.OpenElement(160, "div");
__builder3.AddAttribute(161, "class", "grid-cell-ellipsis");
__builder3.AddAttribute(162, "title", 
             details.ProcessTag5
);
__builder3.AddContent(163, 
                           details.ProcessTag5
);
__builder3.CloseElement();
}));
__builder2.CloseComponent();
break;
                    
                    // Note column, text filter, width auto.
                    case 7:
__builder2.OpenComponent<Telerik.Blazor.Components.GridColumn>(164);
__builder2.AddComponentParameter(165, "Field", "ExternalProcessNote");
__builder2.AddComponentParameter(166, "Title", (string)(L["List_Note"]));
__builder2.AddComponentParameter(167, "Width", "auto");
__builder2.AddAttribute(168, "FilterMenuTemplate", (Microsoft.AspNetCore.Components.RenderFragment<Telerik.Blazor.Components.FilterMenuTemplateContext>)((filterContext) => (__builder3) =>
{
__builder3.OpenComponent<CyteNix.Shared.TextFilterMenu>(169);
__builder3.AddComponentParameter(170, "FilterContext", filterContext);
__builder3.CloseComponent();
}));
__builder2.AddAttribute(171, "Template", (Microsoft.AspNetCore.Components.RenderFragment<object>)((context) => (__builder3) =>
{
ExternalProcessInfo details = context as ExternalProcessInfo;
__builder3.OpenElement(172, "div");
__builder3.AddAttribute(173, "class", "grid-cell-ellipsis");
__builder3.AddAttribute(174, "title", 
             details.ExternalProcessNote
);
__builder3.AddContent(175, 
                           details.ExternalProcessNote
);
__builder3.CloseElement();
}));
__builder2.CloseComponent();
break;
                        
                    // Account column, with a text filter and default width.
                    case 8:
__builder2.OpenComponent<Telerik.Blazor.Components.GridColumn>(176);
__builder2.AddComponentParameter(177, "Field", "Account");
__builder2.AddComponentParameter(178, "Title", (string)(L["List_Account"]));
__builder2.AddAttribute(179, "FilterMenuTemplate", (Microsoft.AspNetCore.Components.RenderFragment<Telerik.Blazor.Components.FilterMenuTemplateContext>)((filterContext) => (__builder3) =>
{
__builder3.OpenComponent<CyteNix.Shared.TextFilterMenu>(180);
__builder3.AddComponentParameter(181, "FilterContext", filterContext);
__builder3.CloseComponent();
}));
__builder2.AddAttribute(182, "Template", (Microsoft.AspNetCore.Components.RenderFragment<object>)((context) => (__builder3) =>
{
ExternalProcessInfo details = context as ExternalProcessInfo;
__builder3.OpenElement(183, "div");
__builder3.AddAttribute(184, "class", "grid-cell-ellipsis");
__builder3.AddAttribute(185, "title", 
             details.Account
);
__builder3.AddContent(186, 
                           details.Account
);
__builder3.CloseElement();
}));
__builder2.CloseComponent();
break;
                    
                    // Workflow column, text filter, width auto.
                    case 9:
__builder2.OpenComponent<Telerik.Blazor.Components.GridColumn>(187);
__builder2.AddComponentParameter(188, "Field", "Workflow");
__builder2.AddComponentParameter(189, "Title", (string)(L["List_Flow"]));
__builder2.AddComponentParameter(190, "Width", "auto");
__builder2.AddAttribute(191, "FilterMenuTemplate", (Microsoft.AspNetCore.Components.RenderFragment<Telerik.Blazor.Components.FilterMenuTemplateContext>)((filterContext) => (__builder3) =>
{
__builder3.OpenComponent<CyteNix.Shared.TextFilterMenu>(192);
__builder3.AddComponentParameter(193, "FilterContext", filterContext);
__builder3.CloseComponent();
}));
__builder2.AddAttribute(194, "Template", (Microsoft.AspNetCore.Components.RenderFragment<object>)((context) => (__builder3) =>
{
ExternalProcessInfo details = context as ExternalProcessInfo;
__builder3.OpenElement(195, "div");
__builder3.AddAttribute(196, "class", "grid-cell-ellipsis");
__builder3.AddAttribute(197, "title", 
             details.Workflow
);
__builder3.AddContent(198, 
                           details.Workflow
);
__builder3.CloseElement();
}));
__builder2.CloseComponent();
break;
                        
                    // Creator column. Its filter starts with the StartsWith operator instead of
                    // the grid's default one.
                    case 10:
__builder2.OpenComponent<Telerik.Blazor.Components.GridColumn>(199);
__builder2.AddComponentParameter(200, "Field", "UserCreation");
__builder2.AddComponentParameter(201, "Title", (string)(L["List_User"]));
__builder2.AddComponentParameter(202, "Width", "auto");
__builder2.AddComponentParameter(203, "DefaultFilterOperator", (Telerik.DataSource.FilterOperator?)Telerik.DataSource.FilterOperator.StartsWith);
__builder2.AddAttribute(204, "FilterMenuTemplate", (Microsoft.AspNetCore.Components.RenderFragment<Telerik.Blazor.Components.FilterMenuTemplateContext>)((filterContext) => (__builder3) =>
{
__builder3.OpenComponent<CyteNix.Shared.TextFilterMenu>(205);
__builder3.AddComponentParameter(206, "FilterContext", filterContext);
__builder3.CloseComponent();
}));
__builder2.AddAttribute(207, "Template", (Microsoft.AspNetCore.Components.RenderFragment<object>)((context) => (__builder3) =>
{
ExternalProcessInfo details = context as ExternalProcessInfo;
__builder3.OpenElement(208, "div");
__builder3.AddAttribute(209, "class", "grid-cell-ellipsis");
__builder3.AddAttribute(210, "title", 
             details.UserCreation
);
__builder3.AddContent(211, 
                           details.UserCreation
);
__builder3.CloseElement();
}));
__builder2.CloseComponent();
break;
                        
                    // Priority is not filterable. The tooltip needs a string, so it uses ToString,
                    // while the cell content takes the value directly.
                    case 11:
__builder2.OpenComponent<Telerik.Blazor.Components.GridColumn>(212);
__builder2.AddComponentParameter(213, "Field", "Priority");
__builder2.AddComponentParameter(214, "Title", (string)(L["List_Priority"]));
__builder2.AddComponentParameter(215, "Width", "120px");
__builder2.AddComponentParameter(216, "Filterable", false);
__builder2.AddAttribute(217, "Template", (Microsoft.AspNetCore.Components.RenderFragment<object>)((context) => (__builder3) =>
{
ExternalProcessInfo details = context as ExternalProcessInfo;
__builder3.OpenElement(218, "div");
__builder3.AddAttribute(219, "class", "grid-cell-ellipsis");
__builder3.AddAttribute(220, "title", 
             details.Priority.ToString()
);
__builder3.AddContent(221, 
                           details.Priority
);
__builder3.CloseElement();
}));
__builder2.CloseComponent();
break;
                        
                    // Document count is shown as a ready-made string and can be neither filtered
                    // nor sorted.
                    case 12:
__builder2.OpenComponent<Telerik.Blazor.Components.GridColumn>(222);
__builder2.AddComponentParameter(223, "Field", "DocumentCountString");
__builder2.AddComponentParameter(224, "Title", (string)(L["List_NbrDocs"]));
__builder2.AddComponentParameter(225, "Width", "120px");
__builder2.AddComponentParameter(226, "Filterable", false);
__builder2.AddComponentParameter(227, "Sortable", false);
__builder2.AddAttribute(228, "Template", (Microsoft.AspNetCore.Components.RenderFragment<object>)((context) => (__builder3) =>
{
ExternalProcessInfo details = context as ExternalProcessInfo;
__builder3.OpenElement(229, "div");
__builder3.AddAttribute(230, "class", "grid-cell-ellipsis");
__builder3.AddAttribute(231, "title", 
             details.DocumentCountString
);
__builder3.AddContent(232, 
                           details.DocumentCountString
);
__builder3.CloseElement();
}));
__builder2.CloseComponent();
break; 
                        
                    // Tag description column. Its title comes from the ProcessTags:ProcessTagDesc
                    // configuration key, with the same null-title result when the key is absent.
                    case 13:
__builder2.OpenComponent<Telerik.Blazor.Components.GridColumn>(233);
__builder2.AddComponentParameter(234, "Field", "ProcessTagDescription");
__builder2.AddComponentParameter(235, "Title", (string)(Configuration.GetSection("ProcessTags:ProcessTagDesc").Value));
__builder2.AddComponentParameter(236, "Width", "auto");
__builder2.AddAttribute(237, "FilterMenuTemplate", (Microsoft.AspNetCore.Components.RenderFragment<Telerik.Blazor.Components.FilterMenuTemplateContext>)((filterContext) => (__builder3) =>
{
__builder3.OpenComponent<CyteNix.Shared.TextFilterMenu>(238);
__builder3.AddComponentParameter(239, "FilterContext", filterContext);
__builder3.CloseComponent();
}));
__builder2.AddAttribute(240, "Template", (Microsoft.AspNetCore.Components.RenderFragment<object>)((context) => (__builder3) =>
{
ExternalProcessInfo details = context as ExternalProcessInfo;
__builder3.OpenElement(241, "div");
__builder3.AddAttribute(242, "class", "grid-cell-ellipsis");
__builder3.AddAttribute(243, "title", 
             details.ProcessTagDescription
);
__builder3.AddContent(244, 
                           details.ProcessTagDescription
);
__builder3.CloseElement();
}));
__builder2.CloseComponent();
break;
                        
                    // Import object type: 100px wide, not filterable.
                    case 14:
__builder2.OpenComponent<Telerik.Blazor.Components.GridColumn>(245);
__builder2.AddComponentParameter(246, "Field", "ImportObjectType");
__builder2.AddComponentParameter(247, "Title", (string)(L["List_ImportObjectType"]));
__builder2.AddComponentParameter(248, "Width", "100px");
__builder2.AddComponentParameter(249, "Filterable", false);
__builder2.AddAttribute(250, "Template", (Microsoft.AspNetCore.Components.RenderFragment<object>)((context) => (__builder3) =>
{
ExternalProcessInfo details = context as ExternalProcessInfo;
__builder3.OpenElement(251, "div");
__builder3.AddAttribute(252, "class", "grid-cell-ellipsis");
__builder3.AddAttribute(253, "title", 
             details.ImportObjectType
);
__builder3.AddContent(254, 
                           details.ImportObjectType
);
__builder3.CloseElement();
}));
__builder2.CloseComponent();
break;
                        
                    // Creation date uses the date filter menu instead of the text one.
                    // DisplayFormat and the template use the same pattern.
                    case 15:
__builder2.OpenComponent<Telerik.Blazor.Components.GridColumn>(255);
__builder2.AddComponentParameter(256, "Field", "DateCreated");
__builder2.AddComponentParameter(257, "Title", (string)(L["List_CreationDate"]));
__builder2.AddComponentParameter(258, "DisplayFormat", "{0:dd/MM/yyyy}");
__builder2.AddComponentParameter(259, "Width", "auto");
__builder2.AddAttribute(260, "FilterMenuTemplate", (Microsoft.AspNetCore.Components.RenderFragment<Telerik.Blazor.Components.FilterMenuTemplateContext>)((filterContext) => (__builder3) =>
{
__builder3.OpenComponent<CyteNix.Shared.DateFilterMenu>(261);
__builder3.AddComponentParameter(262, "FilterContext", filterContext);
__builder3.CloseComponent();
}));
__builder2.AddAttribute(263, "Template", (Microsoft.AspNetCore.Components.RenderFragment<object>)((context) => (__builder3) =>
{
ExternalProcessInfo details = context as ExternalProcessInfo;
                        // The template formats the cell text itself. In a .NET custom format, the
                        // slash is replaced by the current culture's date separator, so a culture
                        // that uses dots shows day.month.year with two-digit day and month.
                        string text = details.DateCreated.ToString("dd/MM/yyyy");
__builder3.OpenElement(264, "div");
__builder3.AddAttribute(265, "class", "grid-cell-ellipsis");
__builder3.AddAttribute(266, "title", 
                                 text
);
__builder3.AddContent(267, 
                                     text
);
__builder3.CloseElement();
}));
__builder2.CloseComponent();
break;
                    
                    // Activity state is filtered by choosing from StatusFilterOptions in a select
                    // menu, not by typing text.
                    case 16:
__builder2.OpenComponent<Telerik.Blazor.Components.GridColumn>(268);
__builder2.AddComponentParameter(269, "Field", "ActivityStateString");
__builder2.AddComponentParameter(270, "Title", (string)(L["List_ActivityState"]));
__builder2.AddComponentParameter(271, "Width", "164px");
__builder2.AddAttribute(272, "FilterMenuTemplate", (Microsoft.AspNetCore.Components.RenderFragment<Telerik.Blazor.Components.FilterMenuTemplateContext>)((filterContext) => (__builder3) =>
{
__builder3.OpenComponent<CyteNix.Shared.SelectFilterMenu>(273);
__builder3.AddComponentParameter(274, "FilterContext", filterContext);
__builder3.AddComponentParameter(275, "Options", StatusFilterOptions);
__builder3.CloseComponent();
}));
__builder2.AddAttribute(276, "Template", (Microsoft.AspNetCore.Components.RenderFragment<object>)((context) => (__builder3) =>
{
ExternalProcessInfo details = context as ExternalProcessInfo;
                        String statusString = "";
                        string css = String.Empty;
                        // Picks the css modifier for the state badge. READY and COMPLETED share
                        // stateready, SUSPENDED gets statesuspended, ERROR gets stateerror, and
                        // PROCESSING, RESERVED and any other value get stateother.
                        switch (details.ActivityState)
                        {
                            case ActivityStates.READY:
                                statusString = L["Activity_Status_Ready"];
                                css = "stateready";
                                break;
                            case ActivityStates.SUSPENDED:
                                statusString = L["Activity_Status_Suspended"];
                                css = "statesuspended";
                                break;
                            case ActivityStates.COMPLETED:
                                statusString = L["Activity_Status_Completed"];
                                css = "stateready";
                                break;
                            case ActivityStates.ERROR:
                                statusString = L["Activity_Status_Error"];
                                css = "stateerror";
                                break;
                            case ActivityStates.PROCESSING:
                                statusString = L["Activity_Status_Processing"];
                                css = "stateother";
                                break;
                            case ActivityStates.RESERVED:
                                statusString = L["Activity_Status_Reserved"];
                                css = "stateother";
                                break;
                            default:
                                statusString = details.ActivityState.ToString();
                                css = "stateother";
                                break;
                        }
// The badge always carries the stateoverview class plus the chosen modifier. Its text is the enum
// name upper-cased, so a READY state shows READY whatever the UI culture.
__builder3.OpenElement(277, "div");
__builder3.AddAttribute(278, "class", "stateoverview " + 
                                                         css
);
__builder3.AddContent(279, 
                                                              details.ActivityState.ToString().ToUpper()
);
__builder3.CloseElement();
}));
__builder2.CloseComponent();
break;
                        
                    // Type column: 80px wide, not filterable.
                    case 17:
__builder2.OpenComponent<Telerik.Blazor.Components.GridColumn>(280);
__builder2.AddComponentParameter(281, "Field", "TypeString");
__builder2.AddComponentParameter(282, "Title", (string)(L["List_TypeString"]));
__builder2.AddComponentParameter(283, "Width", "80px");
__builder2.AddComponentParameter(284, "Filterable", false);
__builder2.AddAttribute(285, "Template", (Microsoft.AspNetCore.Components.RenderFragment<object>)((context) => (__builder3) =>
{
ExternalProcessInfo details = context as ExternalProcessInfo;
__builder3.OpenElement(286, "div");
__builder3.AddAttribute(287, "class", "grid-cell-ellipsis");
__builder3.AddAttribute(288, "title", 
             details.TypeString
);
__builder3.AddContent(289, 
                           details.TypeString
);
__builder3.CloseElement();
}));
__builder2.CloseComponent();
break;
                    }
                    }
                }));
                // After render, keeps the grid instance in theGridReference so the base class can
                // call into it. On renders where ViewModel is null, the grid is not rendered and
                // this is not assigned.
                __builder.AddComponentReferenceCapture(290, (__value) => {
                                              theGridReference = (Telerik.Blazor.Components.TelerikGrid<CECommon.Structures.ExternalProcessInfo>)__value;
                });
                __builder.CloseComponent();
            }
            
// Closes the grid container.
__builder.CloseElement();

         if (this is not null) {
            // The process history dialog renders on every pass and gets the same ViewModel as the
            // grid. It can therefore receive null before the view model is ready.
            __builder.OpenComponent<CyteNix.Pages.Monitor.ProcessHistoryDialog>(291);
            __builder.AddComponentParameter(292, "ViewModel", ViewModel);
            __builder.CloseComponent();
        }

            // The row context menu is created through the TypeInference helper so that its item
            // type is inferred as ContextMenuItem. MenuItems supplies the entries. The four field
            // names tell the menu which ContextMenuItem properties hold the text, icon, disabled
            // flag and separator flag. A click calls ContextMenuClickHandler with the chosen item,
            // and the menu instance is stored in TheContextMenu.
            global::__Blazor.CyteNix.Pages.MonitorList.TypeInference.CreateTelerikContextMenu_0<ContextMenuItem>(__builder, 293, 294, MenuItems, 295, "Text", 296, "Icon", 297, "Disabled", 298, "Separator", 299, Microsoft.AspNetCore.Components.EventCallback.Factory.Create<ContextMenuItem>(this, (ContextMenuItem itm) => ContextMenuClickHandler(itm)), 300, (__value) => {
                TheContextMenu = __value;
            });
            // Closes the outermost content div opened at the start of the method.
            __builder.CloseElement();
        }
        
        /// <summary>
        /// Localizer for this page. Every L lookup above resolves its key against the MonitorList
        /// resources, and it is injected before the first render.
        /// </summary>
        [Inject]
        private IStringLocalizer<MonitorList> L { get; set; }
    }
}
namespace __Blazor.CyteNix.Pages.MonitorList
{
    /// <summary>
    /// Holds a helper that opens a generic component from typed arguments, so its type parameter is
    /// inferred at the call site and not written out.
    /// </summary>
    internal static class TypeInference
    {
        /// <summary>
        /// Opens a TelerikContextMenu of TItem and sets Data, the four field-name parameters and
        /// OnClick, each with the sequence number the caller passed. That keeps the numbers fixed
        /// per call site, as the diffing requires. TItem is inferred from the data and the click
        /// callback, which must agree.
        /// </summary>
        public static void CreateTelerikContextMenu_0<TItem>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Collections.Generic.IEnumerable<TItem> __arg0, int __seq1, string __arg1, int __seq2, string __arg2, int __seq3, string __arg3, int __seq4, string __arg4, int __seq5, global::Microsoft.AspNetCore.Components.EventCallback<TItem> __arg5, int __seq6, global::System.Action<global::Telerik.Blazor.Components.TelerikContextMenu<TItem>> __arg6)
        {
            __builder.OpenComponent<global::Telerik.Blazor.Components.TelerikContextMenu<TItem>>(seq);
            __builder.AddComponentParameter(__seq0, "Data", __arg0);
            __builder.AddComponentParameter(__seq1, "TextField", __arg1);
            __builder.AddComponentParameter(__seq2, "IconField", __arg2);
            __builder.AddComponentParameter(__seq3, "DisabledField", __arg3);
            __builder.AddComponentParameter(__seq4, "SeparatorField", __arg4);
            __builder.AddComponentParameter(__seq5, "OnClick", __arg5);
            // The captured instance arrives as an object, so it is cast back to the typed menu
            // before the caller's setter receives it.
            __builder.AddComponentReferenceCapture(__seq6, (__value) => {
                __arg6((global::Telerik.Blazor.Components.TelerikContextMenu<TItem>)__value);
            });
            __builder.CloseComponent();
        }
    }
}
#pragma warning restore 1591
