// Stand-in for Telerik Reporting (not served here): Report, ReportParameter, ReportPackager and InstanceReportSource, written from their callers in src/.
// A .trdp file of this stand-in is a zip holding one entry "report.json", e.g.
//   {"Name": "Batches", "Query": "SELECT name, created FROM batches WHERE project_id = @ProjectId",
//    "ReportParameters": [{"Name": "ProjectId", "Text": "Project", "Type": "Integer", "Visible": true,
//                    "AllowNull": false, "AllowBlank": false, "MultiValue": false, "Value": "1"}]}
// Type is one of Boolean, DateTime, Integer, Float, String; Value is the default, as text. Flags left out: Visible and AllowBlank true, the others false.
// Rendering (ReportProcessor) runs Query through ConnectionString with each parameter as @Name.
using System.IO.Compression;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Telerik.Reporting
{
    public enum ReportParameterType
    {
        String,
        Boolean,
        DateTime,
        Integer,
        Float
    }

    public class ReportParameter
    {
        public string Name { get; set; }
        public string Text { get; set; }
        public ReportParameterType Type { get; set; }
        public bool Visible { get; set; } = true;
        public bool AllowNull { get; set; }
        public bool AllowBlank { get; set; } = true;
        public bool MultiValue { get; set; }
        public object Value { get; set; }
    }

    public class Report
    {
        public string Name { get; set; }
        public string Query { get; set; }
        // Set by the caller before rendering; the query runs on this database.
        public string ConnectionString { get; set; }
        public List<ReportParameter> ReportParameters { get; set; } = new();
    }

    public class ReportPackager
    {
        private static readonly JsonSerializerOptions Options = new() { PropertyNameCaseInsensitive = true, Converters = { new JsonStringEnumConverter() } };

        public Report UnpackageDocument(Stream stream)
        {
            using ZipArchive zip = new(stream, ZipArchiveMode.Read);
            ZipArchiveEntry entry = zip.GetEntry("report.json") ?? throw new InvalidDataException("The package holds no report.json.");
            using Stream json = entry.Open();
            Report report = JsonSerializer.Deserialize<Report>(json, Options);
            foreach (ReportParameter parameter in report.ReportParameters)
            {
                parameter.Value = parameter.Value is JsonElement e && e.ValueKind != JsonValueKind.Null ? e.ToString() : null;
            }
            return report;
        }
    }

    public class InstanceReportSource
    {
        public Report ReportDocument { get; set; }
        public Dictionary<string, object> Parameters { get; } = new(StringComparer.OrdinalIgnoreCase);
    }
}
