namespace CyteNix.Data.Reporting
{
    /// <summary>
    /// A report file as the report picker lists it.
    /// </summary>
    public class DynamicReportListItem
    {
        public string Id { get; set; }

        public string DisplayName { get; set; }

        public string FileName { get; set; }
    }

    /// <summary>
    /// A report with the parameters it asks for.
    /// </summary>
    public class DynamicReportDefinition
    {
        public DynamicReportListItem Report { get; set; }

        public List<DynamicReportParameterDefinition> Parameters { get; set; } = new();
    }

    public class DynamicReportParameterDefinition
    {
        public string Name { get; set; }

        public string Label { get; set; }

        public DynamicReportParameterType Type { get; set; }

        public bool Visible { get; set; }

        public bool AllowNull { get; set; }

        public bool AllowBlank { get; set; }

        public bool Required { get; set; }

        public bool MultiValue { get; set; }

        public object DefaultValue { get; set; }
    }

    /// <summary>
    /// A request to run a report in a context with the given parameter values.
    /// </summary>
    public record DynamicReportExecutionRequest
    {
        public DynamicReportContext Context { get; init; }

        public string ReportId { get; init; }

        public DynamicReportExportFormat ExportFormat { get; init; }

        public IReadOnlyCollection<DynamicReportParameterValue> Parameters { get; init; } = Array.Empty<DynamicReportParameterValue>();
    }

    public record DynamicReportParameterValue(string Name, object Value);

    /// <summary>
    /// The rendered report, ready to download.
    /// </summary>
    public record DynamicReportExecutionResult(string FileName, byte[] DocumentBytes, string ContentType);
}
