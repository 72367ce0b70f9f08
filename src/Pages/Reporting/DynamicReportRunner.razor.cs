/*
 * Lets the user pick a report from the catalog for the current context, fill in its parameters and
 * download the rendered file. When the ReportContext parameter changes, the report list is
 * reloaded, the first report is selected and its parameter inputs are rebuilt from the report
 * definition. Picking another report rebuilds only the inputs. Running builds a request from the
 * selected id, the context, the export format and every parameter's value, renders it through the
 * execution service and streams the bytes to the browser through JS interop. Failures reach the
 * parent only as the exception message through OnError, and the spinner is hidden on every path.
 */
namespace CyteNix.Pages.Reporting;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.JSInterop;
using CyteNix.Data.Reporting;
using CyteNix.Services;
using CyteNix.Resources.Pages;

[Authorize]
public partial class DynamicReportRunner
{
    [Parameter] public DynamicReportContext ReportContext { get; set; }
    [Parameter] public EventCallback<string> OnError { get; set; }

    [Inject]
    private IJSRuntime JSRuntime { get; set; } = null!;

    [Inject]
    private SpinnerService SpinnerService { get; set; } = null!;

    [Inject]
    private IReportExecutionService ReportExecutionService { get; set; } = null!;

    [Inject]
    private IReportCatalogService ReportCatalogService { get; set; } = null!;

    [Inject]
    private IStringLocalizer<CyteNix.Pages.ReportingGeneral> L { get; set; } = null!;

    private List<DynamicReportListItem> Reports { get; set; } = new();
    private List<DynamicReportParameterInput> Parameters { get; set; } = new();
    private string SelectedReportId { get; set; } = string.Empty;
    /// <summary>
    /// The context the current list was loaded for, kept so later re-renders with the same context
    /// do not reset the selection or the values already entered.
    /// </summary>
    private DynamicReportContext? LoadedContext { get; set; }

    /// <summary>
    /// Only filters what is shown; hidden parameters stay in Parameters and are still sent when the
    /// report runs.
    /// </summary>
    private List<DynamicReportParameterInput> VisibleParameters =>
        this.Parameters.Where(parameter => parameter.Definition.Visible).ToList();

    /// <summary>
    /// Checks every parameter, visible or hidden; a report with no parameters passes because All is
    /// true on an empty list.
    /// </summary>
    private bool CanRun =>
        !string.IsNullOrWhiteSpace(this.SelectedReportId) &&
        this.Parameters.All(parameter => !parameter.IsMissingRequired());

    protected override void OnParametersSet()
    {
        // OnParametersSet runs on every parent re-render, so an unchanged context keeps the
        // current state.
        if (this.LoadedContext == this.ReportContext)
        {
            return;
        }

        this.LoadedContext = this.ReportContext;
        this.LoadReports();
    }

    private void LoadReports()
    {
        this.Reports = this.ReportCatalogService.GetReports(this.ReportContext).ToList();
        // Falls back to an empty id when the catalog returns nothing, which leaves Parameters
        // empty and CanRun false.
        this.SelectedReportId = this.Reports.FirstOrDefault()?.Id ?? string.Empty;
        this.LoadParameters();
    }

    private Task OnReportChangedAsync(string reportId)
    {
        this.SelectedReportId = reportId;
        this.LoadParameters();
        return Task.CompletedTask;
    }

    private void LoadParameters()
    {
        // Cleared first so that a blank id or an unknown definition leaves no inputs from the
        // previous report.
        this.Parameters = new List<DynamicReportParameterInput>();

        if (string.IsNullOrWhiteSpace(this.SelectedReportId))
        {
            return;
        }

        DynamicReportDefinition? definition = this.ReportCatalogService.GetReportDefinition(this.ReportContext, this.SelectedReportId);

        if (definition is null)
        {
            return;
        }

        // One input per defined parameter, in definition order.
        this.Parameters = definition.Parameters
            .Select(parameter => new DynamicReportParameterInput(parameter))
            .ToList();
    }

    private async Task RunReportAsync(DynamicReportExportFormat exportFormat)
    {
        if (!this.CanRun)
        {
            return;
        }

        try
        {
            this.SpinnerService.Show(this.L["Run"], 500);

            var request = new DynamicReportExecutionRequest
            {
                ReportId = this.SelectedReportId,
                Context = this.ReportContext,
                ExportFormat = exportFormat,
                Parameters = this.Parameters
                    .Select(parameter => new DynamicReportParameterValue(parameter.Name, parameter.ToReportValue()))
                    .ToList(),
            };

            DynamicReportExecutionResult result = this.ReportExecutionService.RenderReport(request);

            // The stream and its reference are disposed only after the interop call has finished
            // reading them.
            await using MemoryStream stream = new(result.DocumentBytes);
            using DotNetStreamReference streamRef = new(stream);
            await this.JSRuntime.InvokeVoidAsync("downloadFileFromStream", result.FileName, streamRef);
        }
        catch (Exception ex)
        {
            // With no subscriber the exception goes no further, and finally still hides the
            // spinner.
            if (this.OnError.HasDelegate)
            {
                await this.OnError.InvokeAsync(ex.Message);
            }
        }
        finally
        {
            this.SpinnerService.Hide();
        }
    }
}
