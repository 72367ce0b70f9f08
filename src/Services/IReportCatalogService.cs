/*
 * Three report interfaces that each work from a DynamicReportContext or a request. The catalog
 * lists reports, returns a definition that may be null and resolves a path by report id. One
 * interface supplies a connection string, and the last renders a request to a result, with a
 * separate PDF call.
 */
namespace CyteNix.Services
{
    using System.Collections.Generic;
    using CyteNix.Data.Reporting;

    public interface IReportCatalogService
    {
        IReadOnlyList<DynamicReportListItem> GetReports(DynamicReportContext context);

        DynamicReportDefinition? GetReportDefinition(DynamicReportContext context, string reportId);

        string ResolveReportPath(DynamicReportContext context, string reportId);
    }

    public interface IReportConnectionStringProvider
    {
        string GetConnectionString(DynamicReportContext context);
    }

    public interface IReportExecutionService
    {
        DynamicReportExecutionResult RenderReport(DynamicReportExecutionRequest request);

        DynamicReportExecutionResult RenderPdf(DynamicReportExecutionRequest request);
    }
}
