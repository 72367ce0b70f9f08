/*
 * Renders the general tracing reporting page by building a Blazor render tree by hand. It always
 * draws a sub-navigation bar. Once the inherited ViewModel exists, it also draws a toolbar of
 * action buttons, a panel of search fields, a paged Telerik grid of ExternalProcessInfo rows and a
 * details dialog. Search fields write straight into ViewModel.SearchCriteria through two-way
 * bindings. The grid pulls its rows through the base class's ReadSearchItems and keeps page number
 * and page size in base-class properties. The helpers emit repeated markup from a base sequence
 * number plus fixed offsets, so each call site reserves a block of numbers that must not overlap
 * the next one.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Extensions.Localization;
using CyteNix.Shared;
using CyteNix.Data.Reporting;
using CyteNix.Pages.Reporting;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using CECommon.Structures;

namespace CyteNix.Pages
{
    /// <summary>
    /// The two attributes stack, so a user must be authenticated and also satisfy the AppReporting
    /// policy to reach this route.
    /// </summary>
    [Authorize]
    [Authorize(Policy = "AppReporting")]
    [Route("/reportinggeneral")]
    [Layout(typeof(MainLayout))]
    public class ReportingGeneral : ReportingGeneralModel
    {
        /// <summary>
        /// Used by the grid's two date columns to build their cell text: day/month/year, then
        /// 24-hour time to the second.
        /// </summary>
        private const string DateTimeDisplayFormat = "dd/MM/yyyy HH:mm:ss";

        /// <summary>
        /// Emitted as raw markup at the top of the page: a zero-size, aria-hidden SVG whose symbols
        /// can be referenced by id, followed by a link to the Reporting stylesheet.
        /// </summary>
        private const string HeadMarkup = "<svg aria-hidden=\"true\" style=\"position: absolute; width: 0; height: 0; overflow: hidden;\" version=\"1.1\" xmlns=\"http://www.w3.org/2000/svg\" xmlns:xlink=\"http://www.w3.org/1999/xlink\"><defs><symbol id=\"icon-edit\" viewBox=\"0 0 32 32\"><path d=\"M4 23v5h5l14.747-14.747-5-5-14.747 14.747zM27.613 9.387c0.52-0.52 0.52-1.36 0-1.880l-3.12-3.12c-0.52-0.52-1.36-0.52-1.88 0l-2.44 2.44 5 5 2.44-2.44z\"></path></symbol>\r\n        <symbol id=\"icon-delete\" viewBox=\"0 0 32 32\"><path d=\"M8 25.333c0 1.467 1.2 2.667 2.667 2.667h10.667c1.467 0 2.667-1.2 2.667-2.667v-16h-16v16zM25.333 5.333h-4.667l-1.333-1.333h-6.667l-1.333 1.333h-4.667v2.667h18.667v-2.667z\"></path></symbol>\r\n        <symbol id=\"icon-save\" viewBox=\"0 0 32 32\"><path d=\"M22.667 4h-16c-1.48 0-2.667 1.2-2.667 2.667v18.667c0 1.467 1.187 2.667 2.667 2.667h18.667c1.467 0 2.667-1.2 2.667-2.667v-16l-5.333-5.333zM16 25.333c-2.213 0-4-1.787-4-4s1.787-4 4-4 4 1.787 4 4-1.787 4-4 4zM20 12h-13.333v-5.333h13.333v5.333z\"></path></symbol>\r\n        <symbol id=\"icon-cancel\" viewBox=\"0 0 32 32\"><path d=\"M16 2.667c-7.373 0-13.333 5.96-13.333 13.333s5.96 13.333 13.333 13.333 13.333-5.96 13.333-13.333-5.96-13.333-13.333-13.333zM22.667 20.787l-1.88 1.88-4.787-4.787-4.787 4.787-1.88-1.88 4.787-4.787-4.787-4.787 1.88-1.88 4.787 4.787 4.787-4.787 1.88 1.88-4.787 4.787 4.787 4.787z\"></path></symbol>\r\n        <symbol id=\"icon-add_circle_outline\" viewBox=\"0 0 32 32\"><path d=\"M17.333 9.333h-2.667v5.333h-5.333v2.667h5.333v5.333h2.667v-5.333h5.333v-2.667h-5.333v-5.333zM16 2.667c-7.36 0-13.333 5.973-13.333 13.333s5.973 13.333 13.333 13.333 13.333-5.973 13.333-13.333-5.973-13.333-13.333-13.333zM16 26.667c-5.88 0-10.667-4.787-10.667-10.667s4.787-10.667 10.667-10.667 10.667 4.787 10.667 10.667-4.787 10.667-10.667 10.667z\"></path></symbol></defs></svg>\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"css/Reporting.css\">\r\n\r\n";

        /// <summary>
        /// Used only to pass into ViewModel.DownloadLog.
        /// </summary>
        [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
        /// <summary>
        /// Every visible label on the page is looked up through this localizer by key.
        /// </summary>
        [Inject] private IStringLocalizer<ReportingGeneral> L { get; set; } = default!;

        /// <summary>
        /// Only the outer div and the sub-menu render unconditionally. Everything that dereferences
        /// ViewModel sits behind the null check, so the first render before ViewModel is assigned
        /// shows just the navigation.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed per source position, as Blazor's diffing expects. In this
            // file they run from 0 up to 329 across all helpers, so any new frame needs a number
            // not already in use.
            builder.AddMarkupContent(0, HeadMarkup);
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "content");
            builder.AddAttribute(3, "style", "padding-top: 66px;");
            BuildSubMenu(builder);
            if (ViewModel != null)
            {
                BuildToolbar(builder);
                BuildSearchPanel(builder);
                BuildResultsGrid(builder);
                // The dialog takes its sequence numbers from after the grid's reference capture at
                // 327. It receives the same ViewModel instance that the toolbar and grid act on.
                builder.OpenComponent<StatProcessDetailsDialog>(328);
                builder.AddComponentParameter(329, "ViewModel", ViewModel);
                builder.CloseComponent();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Two links. The first is marked active because it points at this page's own route.
        /// </summary>
        private void BuildSubMenu(RenderTreeBuilder builder)
        {
            builder.OpenElement(4, "nav");
            builder.AddAttribute(5, "class", "submenu");
            builder.AddAttribute(6, "aria-label", "Sub navigation");
            builder.OpenElement(7, "ul");
            builder.OpenElement(8, "li");
            builder.AddAttribute(9, "class", "active");
            builder.OpenElement(10, "a");
            builder.AddAttribute(11, "href", "/reportinggeneral");
            builder.AddContent(12, L["GeneralTracing"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(13, "\r\n            ");
            builder.OpenElement(14, "li");
            builder.OpenElement(15, "a");
            builder.AddAttribute(16, "href", "/reportingcustom");
            builder.AddContent(17, L["CustomReports"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Toolbar with a localized title and three action buttons that each delegate to the
        /// ViewModel.
        /// </summary>
        private void BuildToolbar(RenderTreeBuilder builder)
        {
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "outer reporting-general-toolbar");
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "first title");
            builder.AddContent(22, L["GeneralTracing"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(23, "\r\n\r\n            ");
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "third reporting-general-actions");
            // Each AddActionButton call consumes five sequence numbers, for example 26 to 30 here.
            // That is why the markup that follows uses 31 and the next button starts at 32.
            AddActionButton(builder, 26, "Button_History", async () =>
            {
                // The explicit StateHasChanged runs after ShowHistory has completed, inside the
                // click handler.
                await ViewModel.ShowHistory();
                StateHasChanged();
            });
            builder.AddMarkupContent(31, "\r\n                ");
            AddActionButton(builder, 32, "Button_DownloadLog", async () =>
            {
                await ViewModel.DownloadLog(JSRuntime);
            });
            builder.AddMarkupContent(37, "\r\n                ");
            AddActionButton(builder, 38, "Button_ReactivateDownload", async () =>
            {
                await ViewModel.EnableDownload();
            });
            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildSearchPanel(RenderTreeBuilder builder)
        {
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "reporting-general-search-panel");
            // Placed on the container, so key presses bubbling up from any search field inside
            // reach SearchKeyDown.
            builder.AddAttribute(45, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, SearchKeyDown));

            // Each call reads the criterion's current value for display, writes edits back through
            // the setter lambda, and passes the expression so the Telerik input can identify the
            // bound property. Without a format, a field uses ten numbers (46 to 55), and the
            // spacer markup takes the next one (56).
            AddSearchField<TelerikNumericTextBox<int?>, int?>(builder, 46, "ProcessId",
                ViewModel.SearchCriteria.ProcessId,
                value => ViewModel.SearchCriteria.ProcessId = value,
                () => ViewModel.SearchCriteria.ProcessId);
            builder.AddMarkupContent(56, "\r\n            ");
            AddSearchField<TelerikTextBox, string>(builder, 57, "Description",
                ViewModel.SearchCriteria.Description,
                value => ViewModel.SearchCriteria.Description = value,
                () => ViewModel.SearchCriteria.Description);
            builder.AddMarkupContent(67, "\r\n            ");
            AddSearchField<TelerikTextBox, string>(builder, 68, "From",
                ViewModel.SearchCriteria.From,
                value => ViewModel.SearchCriteria.From = value,
                () => ViewModel.SearchCriteria.From);
            builder.AddMarkupContent(78, "\r\n            ");
            AddSearchField<TelerikTextBox, string>(builder, 79, "To",
                ViewModel.SearchCriteria.To,
                value => ViewModel.SearchCriteria.To = value,
                () => ViewModel.SearchCriteria.To);
            builder.AddMarkupContent(89, "\r\n            ");
            AddSearchField<TelerikTextBox, string>(builder, 90, "Subject",
                ViewModel.SearchCriteria.Subject,
                value => ViewModel.SearchCriteria.Subject = value,
                () => ViewModel.SearchCriteria.Subject);
            builder.AddMarkupContent(100, "\r\n            ");
            AddSearchField<TelerikTextBox, string>(builder, 101, "FileName",
                ViewModel.SearchCriteria.FileName,
                value => ViewModel.SearchCriteria.FileName = value,
                () => ViewModel.SearchCriteria.FileName);
            builder.AddMarkupContent(111, "\r\n            ");
            AddSearchField<TelerikTextBox, string>(builder, 112, "Workflow",
                ViewModel.SearchCriteria.Workflow,
                value => ViewModel.SearchCriteria.Workflow = value,
                () => ViewModel.SearchCriteria.Workflow);
            builder.AddMarkupContent(122, "\r\n            ");
            AddSearchField<TelerikTextBox, string>(builder, 123, "Account",
                ViewModel.SearchCriteria.Account,
                value => ViewModel.SearchCriteria.Account = value,
                () => ViewModel.SearchCriteria.Account);
            builder.AddMarkupContent(133, "\r\n            ");
            // Date pickers pass a "dd-MM-yyyy" format, which takes one extra sequence number. The
            // block grows to eleven (134 to 144), so the spacer sits at 145.
            AddSearchField<TelerikDatePicker<DateTime?>, DateTime?>(builder, 134, "ProcessStart",
                ViewModel.SearchCriteria.StartProcessTime,
                value => ViewModel.SearchCriteria.StartProcessTime = value,
                () => ViewModel.SearchCriteria.StartProcessTime,
                "dd-MM-yyyy");
            builder.AddMarkupContent(145, "\r\n            ");
            AddSearchField<TelerikDatePicker<DateTime?>, DateTime?>(builder, 146, "ProcessEnd",
                ViewModel.SearchCriteria.EndProcessTime,
                value => ViewModel.SearchCriteria.EndProcessTime = value,
                () => ViewModel.SearchCriteria.EndProcessTime,
                "dd-MM-yyyy");
            builder.AddMarkupContent(157, "\r\n            ");

            builder.OpenElement(158, "div");
            builder.AddAttribute(159, "class", "reporting-general-search-actions");
            // The button occupies 160 to 164, leaving 165 free for the results container.
            AddActionButton(builder, 160, "Button_Search", async () =>
            {
                await SearchProcesses();
            });
            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildResultsGrid(RenderTreeBuilder builder)
        {
            builder.OpenElement(165, "div");
            builder.AddAttribute(166, "class", "reporting-description-results");
            builder.OpenComponent<TelerikGrid<ExternalProcessInfo>>(167);
            // No Data parameter is given. Each time the grid needs rows, for example on paging or
            // sorting, it calls ReadSearchItems to supply them.
            builder.AddComponentParameter(168, "OnRead", EventCallback.Factory.Create<GridReadEventArgs>(this, ReadSearchItems));
            // The grid height is the viewport height less 390px, so the grid fills the space below
            // the toolbar and the search panel.
            builder.AddComponentParameter(169, "Height", "calc(100vh - 390px)");
            builder.AddComponentParameter(170, "Class", "bottomBorder usergrid");
            builder.AddComponentParameter(171, "SelectionMode", GridSelectionMode.Single);
            builder.AddComponentParameter(172, "FilterMode", GridFilterMode.None);
            builder.AddComponentParameter(173, "ShowColumnMenu", false);
            builder.AddComponentParameter(174, "Navigable", true);
            builder.AddComponentParameter(175, "Pageable", true);
            builder.AddComponentParameter(176, "Sortable", true);
            // The ViewModel owns the selection. Changes are forwarded to OnSelectSearchResult, and
            // SelectedItems reads ViewModel.SelectedSearchResults back on each render.
            builder.AddComponentParameter(177, "SelectedItemsChanged", EventCallback.Factory.Create<IEnumerable<ExternalProcessInfo>>(this, items =>
            {
                ViewModel.OnSelectSearchResult(items);
            }));
            builder.AddComponentParameter(178, "SelectedItems", ViewModel.SelectedSearchResults);
            // Page size and page number are two-way pairs. The grid reports changes into
            // SearchPageSize and SearchCurrentPage and reads them back on each render, so they
            // survive re-renders of the page.
            builder.AddComponentParameter(179, "PageSize", SearchPageSize);
            builder.AddComponentParameter(180, "PageSizeChanged", EventCallback.Factory.Create<int>(this, value =>
            {
                SearchPageSize = value;
            }));
            builder.AddComponentParameter(181, "Page", SearchCurrentPage);
            builder.AddComponentParameter(182, "PageChanged", EventCallback.Factory.Create<int>(this, value =>
            {
                SearchCurrentPage = value;
            }));
            // The pager shows page buttons rather than an input box, at most five number buttons
            // at once, with size choices taken from PageSizes.
            builder.AddAttribute(183, "GridSettings", (RenderFragment)(settings =>
            {
                settings.OpenComponent<GridPagerSettings>(184);
                settings.AddComponentParameter(185, "InputType", PagerInputType.Buttons);
                settings.AddComponentParameter(186, "PageSizes", PageSizes);
                settings.AddComponentParameter(187, "ButtonCount", 5);
                settings.CloseComponent();
            }));
            builder.AddAttribute(188, "GridColumns", (RenderFragment)BuildResultColumns);
            // Stores the grid instance in SearchGridRef whenever Blazor attaches the component
            // reference.
            builder.AddComponentReferenceCapture(327, component =>
            {
                SearchGridRef = (TelerikGrid<ExternalProcessInfo>)component;
            });
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// The block size per column depends on which optional parameters are given. For base 189
        /// with a width and no format: Field 190, Title 191, Width 192, Template 193, cell frames
        /// 194 to 197. The next column starts at 199.
        /// </summary>
        private void BuildResultColumns(RenderTreeBuilder columns)
        {
            AddResultColumn(columns, 189, nameof(ExternalProcessInfo.ProcessId), L["ProcessId"].Value, "90px", null, item => item.ProcessId);
            // The tag column titles come from configuration values. If a key is absent,
            // GetSection(...).Value is null and the column gets a null title.
            AddResultColumn(columns, 199, nameof(ExternalProcessInfo.ProcessTagDescription), Configuration.GetSection("ProcessTags:ProcessTagDesc").Value, "auto", null, item => item.ProcessTagDescription);
            // With no width and no format the block is smaller. For 209: Field 210, Title 211,
            // Template 212, cells 213 to 216, and the next column starts at 218.
            AddResultColumn(columns, 209, nameof(ExternalProcessInfo.ProcessTag1), Configuration.GetSection("ProcessTags:ProcessTag1").Value, null, null, item => item.ProcessTag1);
            AddResultColumn(columns, 218, nameof(ExternalProcessInfo.ProcessTag2), Configuration.GetSection("ProcessTags:ProcessTag2").Value, null, null, item => item.ProcessTag2);
            AddResultColumn(columns, 227, nameof(ExternalProcessInfo.ProcessTag3), Configuration.GetSection("ProcessTags:ProcessTag3").Value, null, null, item => item.ProcessTag3);
            AddResultColumn(columns, 236, nameof(ExternalProcessInfo.From), L["From"].Value, "170px", null, item => item.From);
            AddResultColumn(columns, 246, nameof(ExternalProcessInfo.To), L["To"].Value, "170px", null, item => item.To);
            AddResultColumn(columns, 256, nameof(ExternalProcessInfo.Subject), L["Subject"].Value, "220px", null, item => item.Subject);
            AddResultColumn(columns, 266, nameof(ExternalProcessInfo.FileName), L["FileName"].Value, "220px", null, item => item.FileName);
            AddResultColumn(columns, 276, nameof(ExternalProcessInfo.Account), L["Account"].Value, "160px", null, item => item.Account);
            AddResultColumn(columns, 286, nameof(ExternalProcessInfo.Workflow), L["Workflow"].Value, "160px", null, item => item.Workflow);
            AddResultColumn(columns, 296, nameof(ExternalProcessInfo.UserCreation), L["ProcessHistory_User"].Value, "180px", null, item => item.UserCreation);
            // DisplayFormat is passed, but the Template renders its own formatted string. For this
            // call, format sits at 309, width at 310, template at 311 and cells at 312 to 315.
            AddResultColumn(columns, 306, nameof(ExternalProcessInfo.DateCreated), L["ProcessStart"].Value, "170px", "{0:dd/MM/yyyy HH:mm:ss}",
                item => item.DateCreated.ToString(DateTimeDisplayFormat));
            // A null ProcessEndTime renders as empty text rather than a formatted date.
            AddResultColumn(columns, 317, nameof(ExternalProcessInfo.ProcessEndTime), L["ProcessEnd"].Value, "170px", "{0:dd/MM/yyyy HH:mm:ss}",
                item => item.ProcessEndTime?.ToString(DateTimeDisplayFormat) ?? "");
        }

        /// <summary>
        /// Uses sequence through sequence+4 and appends an empty span with class "play" after the
        /// label.
        /// </summary>
        private void AddActionButton(RenderTreeBuilder builder, int sequence, string labelKey, Func<Task> onClick)
        {
            builder.OpenElement(sequence, "button");
            builder.AddAttribute(sequence + 1, "class", "btn btnprimary");
            // Creating the callback with this as the receiver routes the click through the
            // component's event handling. As a result, Blazor re-renders the page once the
            // returned task completes.
            builder.AddAttribute(sequence + 2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddContent(sequence + 3, L[labelKey].Value);
            builder.AddMarkupContent(sequence + 4, "<span class=\"play\"></span>");
            builder.CloseElement();
        }

        /// <summary>
        /// TComponent must accept Class, Value, ValueChanged and ValueExpression parameters, plus
        /// Format when one is given. Parameters are set by name, so a mismatch surfaces only at
        /// render time.
        /// </summary>
        private void AddSearchField<TComponent, TValue>(RenderTreeBuilder builder, int sequence, string labelKey,
            TValue value, Action<TValue> setValue, Expression<Func<TValue>> valueExpression, string? format = null)
            where TComponent : IComponent
        {
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "class", "reporting-general-field");
            builder.OpenElement(sequence + 2, "label");
            builder.AddContent(sequence + 3, L[labelKey].Value);
            builder.CloseElement();
            builder.AddMarkupContent(sequence + 4, "\r\n                ");
            builder.OpenComponent<TComponent>(sequence + 5);
            builder.AddComponentParameter(sequence + 6, "Class", "fieldtextbox");
            // Only the presence of the optional format shifts the later numbers, by one. Each call
            // site either always or never passes a format, so a given site produces the same
            // numbering on every render.
            var next = sequence + 7;
            if (format != null)
            {
                builder.AddComponentParameter(next++, "Format", format);
            }
            builder.AddComponentParameter(next, "Value", value);
            builder.AddComponentParameter(next + 1, "ValueChanged", EventCallback.Factory.Create<TValue>(this, setValue));
            // ValueExpression tells the input which property it is bound to, which Blazor's form
            // machinery uses to look up that property's validation state.
            builder.AddComponentParameter(next + 2, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Static because it only needs its arguments; the title is localized or read from
        /// configuration by the caller.
        /// </summary>
        private static void AddResultColumn(RenderTreeBuilder builder, int sequence, string field, string? title,
            string? width, string? displayFormat, Func<ExternalProcessInfo, object?> cellValue)
        {
            builder.OpenComponent<GridColumn>(sequence);
            builder.AddComponentParameter(sequence + 1, "Field", field);
            builder.AddComponentParameter(sequence + 2, "Title", title);
            var next = sequence + 3;
            // Format and width are optional, and each present one takes the next free number in
            // that order. The Template then lands on whatever number is left in next.
            if (displayFormat != null)
            {
                builder.AddComponentParameter(next++, "DisplayFormat", displayFormat);
            }
            if (width != null)
            {
                builder.AddComponentParameter(next++, "Width", width);
            }
            // The cell frames belong to the template's own fragment. They start right after the
            // Template frame and use four numbers.
            var cellSequence = next + 1;
            builder.AddAttribute(next, "Template", (RenderFragment<object>)(context => cell =>
            {
                // The template context arrives as object and is cast to the row type before
                // cellValue is applied.
                var item = context as ExternalProcessInfo;
                var value = cellValue(item!);
                cell.OpenElement(cellSequence, "div");
                cell.AddAttribute(cellSequence + 1, "class", "grid-cell-ellipsis");
                // The same value goes into the title attribute, so text clipped by the ellipsis
                // class can still be read as a tooltip.
                cell.AddAttribute(cellSequence + 2, "title", value);
                cell.AddContent(cellSequence + 3, value);
                cell.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
