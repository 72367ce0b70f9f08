/*
 * Renders a catalog report into a downloadable document. RenderReport resolves the report file and
 * its parameter definitions through the catalog service, unpacks the packaged report, and applies
 * the context's connection string to it. It then binds the request's parameter values against
 * those definitions and hands the source to the report processor. RenderPdf only forces the export
 * format to PDF before delegating. The result carries a sanitized, timestamped file name, the
 * rendered bytes and the content type of the chosen format.
 */
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using CECommon;
using CECommon.Structures;
using CEImport;
using Microsoft.AspNetCore.Components;
using CyteNix.Data.Reporting;
using Telerik.DataSource;
using Telerik.DataSource.Extensions;
using Telerik.Reporting;
using Telerik.Reporting.Processing;

namespace CyteNix.Services;

public sealed class ReportExecutionService : IReportExecutionService
{
	private readonly IReportCatalogService _reportCatalogService;
	private readonly IReportConnectionStringProvider _connectionStringProvider;
	/// <summary>
	/// Matches every character other than ASCII letters, digits, underscore and hyphen; each match
	/// becomes an underscore in output file names.
	/// </summary>
	private static readonly Regex _fileNameSanitizer = new("[^a-zA-Z0-9_\\-]", RegexOptions.Compiled);

	public ReportExecutionService(
		IReportCatalogService reportCatalogService,
		IReportConnectionStringProvider connectionStringProvider)
	{
		_reportCatalogService = reportCatalogService;
		_connectionStringProvider = connectionStringProvider;
	}

	public DynamicReportExecutionResult RenderPdf(DynamicReportExecutionRequest request)
	{
		// The with expression produces a copy, so the caller's request keeps its own export
		// format.
		return RenderReport(request with
		{
			ExportFormat = DynamicReportExportFormat.Pdf
		});
	}

	public DynamicReportExecutionResult RenderReport(DynamicReportExecutionRequest request)
	{
		// Both the path and the definition must resolve; if either is missing,
		// FileNotFoundException is thrown before any file is opened.
		var reportPath = _reportCatalogService.ResolveReportPath(request.Context, request.ReportId)
			?? throw new FileNotFoundException($"Report '{request.ReportId}' was not found.");
		var reportDefinition = _reportCatalogService.GetReportDefinition(request.Context, request.ReportId)
			?? throw new FileNotFoundException($"Report '{request.ReportId}' was not found.");
		var packager = new ReportPackager();
		// The stream stays open until the method returns, which covers unpacking and rendering.
		using var stream = File.OpenRead(reportPath);
		Telerik.Reporting.Report reportDocument = (Telerik.Reporting.Report)packager.UnpackageDocument(stream);
		var connectionString = _connectionStringProvider.GetConnectionString(request.Context);
		var importer = new Importer(null, false);
		importer.Reporting_SetConnectionString(reportDocument, connectionString);
		var reportSource = new InstanceReportSource { ReportDocument = reportDocument };
		AddParameters(reportSource, reportDefinition, request.Parameters);

		var exportFormat = GetExportFormat(request.ExportFormat);
		var reportProcessor = new ReportProcessor();
		var renderingResult = reportProcessor.RenderReport(
			exportFormat.TelerikFormat,
			reportSource,
			new Hashtable());

		return new DynamicReportExecutionResult(
			BuildOutputFileName(request.ReportId, exportFormat.FileExtension),
			renderingResult.DocumentBytes,
			exportFormat.ContentType);
	}

	private static void AddParameters(
		InstanceReportSource reportSource,
		DynamicReportDefinition reportDefinition,
		IReadOnlyCollection<DynamicReportParameterValue> parameterValues)
	{
		// Lookup ignores case, but two supplied values whose names differ only by case, such as
		// "Start" and "start", make ToDictionary throw.
		var values = parameterValues.ToDictionary(
			value => value.Name,
			value => value.Value,
			StringComparer.OrdinalIgnoreCase);
		foreach (var definition in reportDefinition.Parameters)
		{
			var hasValue = values.TryGetValue(definition.Name, out var rawValue);
			// When the request has no value, the definition's default is normalized instead; a
			// required parameter whose value and default both end up null throws.
			var normalizedValue = NormalizeParameterValue(definition, rawValue ?? definition.DefaultValue);
			if (normalizedValue is null && definition.Required)
			{
				throw new InvalidOperationException($"Report parameter '{definition.Name}' is required.");
			}

			// A parameter with neither a supplied value nor a usable default is left off the
			// source, while a supplied value that normalizes to null is still added as null.
			if (!hasValue && normalizedValue is null)
			{
				continue;
			}

			reportSource.Parameters.Add(definition.Name, normalizedValue);
		}
	}

	private static object? NormalizeParameterValue(DynamicReportParameterDefinition definition, object? value)
	{
		if (value is null)
		{
			return null;
		}

		// Values that are not strings pass through without conversion.
		if (value is not string text)
		{
			return value;
		}

		// Blank text becomes null only when the definition allows null; otherwise it falls through
		// to parsing.
		if (string.IsNullOrWhiteSpace(text) && definition.AllowNull)
		{
			return null;
		}

		if (definition.MultiValue)
		{
			// Splitting trims entries and drops empty ones, so "1, 2,,3" of Integer type gives [1,
			// 2, 3]; these parses throw on a bad item, and dates use the current culture.
			var parts = text.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
			return definition.Type switch
			{
				DynamicReportParameterType.Integer => parts.Select(item => int.Parse(item, System.Globalization.CultureInfo.InvariantCulture)).ToArray(),
				DynamicReportParameterType.Float => parts.Select(item => double.Parse(item, System.Globalization.CultureInfo.InvariantCulture)).ToArray(),
				DynamicReportParameterType.DateTime => parts.Select(item => DateTime.Parse(item, System.Globalization.CultureInfo.CurrentCulture)).ToArray(),
				DynamicReportParameterType.Boolean => parts.Select(bool.Parse).ToArray(),
				_ => parts,
			};
		}

		// Single values fall back to the original string when parsing fails, so Integer text "abc"
		// is passed on as "abc".
		return definition.Type switch
		{
			DynamicReportParameterType.Integer => int.TryParse(text, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var intValue) ? intValue : value,
			DynamicReportParameterType.Float => double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var floatValue) ? floatValue : value,
			DynamicReportParameterType.DateTime => DateTime.TryParse(text, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out var dateValue) ? dateValue : value,
			DynamicReportParameterType.Boolean => bool.TryParse(text, out var boolValue) ? boolValue : value,
			_ => text,
		};
	}

	private static ReportExportFormat GetExportFormat(DynamicReportExportFormat format)
	{
		// Every format other than Excel renders as PDF.
		return format switch
		{
			DynamicReportExportFormat.Excel => new ReportExportFormat("XLSX", "xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"),
			_ => new ReportExportFormat("PDF", "pdf", "application/pdf"),
		};
	}

	private static string BuildOutputFileName(string reportId, string extension)
	{
		// For a report id of "sales/Q1 report.trdp", the directory and extension are dropped to
		// give "Q1 report", which becomes "Q1_report" before the local-time stamp and the
		// extension are appended.
		var safeName = _fileNameSanitizer.Replace(Path.GetFileNameWithoutExtension(reportId), "_");
		return $"{safeName}_{DateTime.Now:yyyyMMddHHmmss}.{extension}";
	}

	private sealed record ReportExportFormat(string TelerikFormat, string FileExtension, string ContentType);
}
