/*
 * Lists and describes Telerik report packages (.trdp) kept in a folder that depends on the report
 * context. ResolveReportFolder picks the configured folder if it exists, otherwise a subfolder of
 * the web root. GetReports and ResolveReportPath scan only the top level of that folder. Each
 * package is unpacked with ReportPackager to read its name and parameters. Listing skips packages
 * that fail to load, but GetReportDefinition lets load errors propagate. A report's id is its file
 * name without extension, matched ignoring case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using CyteNix.Data.Reporting;
using Telerik.Reporting;

namespace CyteNix.Services;

public sealed class ReportCatalogService : IReportCatalogService
{
    private readonly IConfiguration _configuration;
    private readonly IWebHostEnvironment _environment;

    public ReportCatalogService(IConfiguration configuration, IWebHostEnvironment environment)
    {
        _configuration = configuration;
        _environment = environment;
    }

    public IReadOnlyList<DynamicReportListItem> GetReports(DynamicReportContext context)
    {
        var reportFolder = ResolveReportFolder(context);
        if (string.IsNullOrWhiteSpace(reportFolder) || !Directory.Exists(reportFolder))
        {
            return Array.Empty<DynamicReportListItem>();
        }

        // Every matching file is unpacked just to build the list, so the cost grows with folder
        // size. Sorting is by bare file name ignoring case, so "b.trdp" and "A.trdp" come back as
        // A then b.
        return Directory.EnumerateFiles(reportFolder, "*.trdp", SearchOption.TopDirectoryOnly)
            .OrderBy(Path.GetFileNameWithoutExtension, StringComparer.OrdinalIgnoreCase)
            .Select(file => TryCreateReportListItem(file))
            .Where(item => item != null)
            .Cast<DynamicReportListItem>()
            .ToList();
    }

    /// <summary>
    /// Returns null when the id matches no file. A package that exists but cannot be unpacked
    /// throws here instead of being skipped.
    /// </summary>
    public DynamicReportDefinition GetReportDefinition(DynamicReportContext context, string reportId)
    {
        var reportPath = ResolveReportPath(context, reportId);
        if (reportPath == null)
        {
            return null;
        }

        var report = LoadReport(reportPath);
        return new DynamicReportDefinition
        {
            Report = CreateReportListItem(reportPath, report),
            Parameters = report.ReportParameters
                .Cast<ReportParameter>()
                .Select(CreateParameterDefinition)
                .ToList()
        };
    }

    public string ResolveReportPath(DynamicReportContext context, string reportId)
    {
        if (string.IsNullOrWhiteSpace(reportId))
        {
            return null;
        }

        // Directory parts and the extension are dropped before matching, so "../x/Sales.trdp"
        // becomes "Sales" and can only match a file directly inside the report folder.
        var safeReportId = Path.GetFileNameWithoutExtension(reportId);
        var reportFolder = ResolveReportFolder(context);
        if (string.IsNullOrWhiteSpace(reportFolder) || !Directory.Exists(reportFolder))
        {
            return null;
        }

        return Directory.EnumerateFiles(reportFolder, "*.trdp", SearchOption.TopDirectoryOnly)
            .FirstOrDefault(file => Path.GetFileNameWithoutExtension(file)
                .Equals(safeReportId, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Any context other than InventoryReporting uses the ReportSrcFolder key and the "Reports"
    /// fallback. If neither the configured nor the fallback folder exists, the configured value is
    /// still returned (possibly null), so callers must check it with Directory.Exists themselves.
    /// </summary>
    private string ResolveReportFolder(DynamicReportContext context)
    {
        var configuredFolder = context == DynamicReportContext.InventoryReporting
            ? _configuration["InventoryReportSrcFolder"]
            : _configuration["ReportSrcFolder"];

        if (!string.IsNullOrWhiteSpace(configuredFolder) && Directory.Exists(configuredFolder))
        {
            return configuredFolder;
        }

        var webRootPath = _environment.WebRootPath;
        if (string.IsNullOrWhiteSpace(webRootPath))
        {
            return configuredFolder;
        }

        var fallbackFolder = context == DynamicReportContext.InventoryReporting
            ? Path.Combine(webRootPath, "InventoryReports")
            : Path.Combine(webRootPath, "Reports");

        return Directory.Exists(fallbackFolder)
            ? fallbackFolder
            : configuredFolder;
    }

    /// <summary>
    /// The bare catch also absorbs the cast failure in LoadReport, so a package holding something
    /// other than a Report simply disappears from the list.
    /// </summary>
    private static DynamicReportListItem TryCreateReportListItem(string reportPath)
    {
        try
        {
            return CreateReportListItem(reportPath, LoadReport(reportPath));
        }
        catch
        {
            return null;
        }
    }

    private static DynamicReportListItem CreateReportListItem(string reportPath, Report report)
    {
        // Id must stay the extension-less file name, since ResolveReportPath matches ids against
        // exactly that.
        var fileName = Path.GetFileNameWithoutExtension(reportPath);
        return new DynamicReportListItem
        {
            Id = fileName,
            DisplayName = string.IsNullOrWhiteSpace(report.Name) ? fileName : report.Name,
            FileName = Path.GetFileName(reportPath)
        };
    }

    private static DynamicReportParameterDefinition CreateParameterDefinition(ReportParameter parameter)
    {
        var parameterType = MapParameterType(parameter.Type);
        return new DynamicReportParameterDefinition
        {
            Name = parameter.Name,
            Label = string.IsNullOrWhiteSpace(parameter.Text) ? parameter.Name : parameter.Text,
            Type = parameterType,
            Visible = parameter.Visible,
            AllowNull = parameter.AllowNull,
            AllowBlank = parameter.AllowBlank,
            Required = !parameter.AllowNull && (parameterType != DynamicReportParameterType.String || !parameter.AllowBlank),
            MultiValue = parameter.MultiValue,
            DefaultValue = parameter.Value
        };
    }

    private static DynamicReportParameterType MapParameterType(ReportParameterType type)
    {
        // Any type not listed here, String included, is treated as String.
        return type switch
        {
            ReportParameterType.Boolean => DynamicReportParameterType.Boolean,
            ReportParameterType.DateTime => DynamicReportParameterType.DateTime,
            ReportParameterType.Integer => DynamicReportParameterType.Integer,
            ReportParameterType.Float => DynamicReportParameterType.Float,
            _ => DynamicReportParameterType.String
        };
    }

    private static Report LoadReport(string reportPath)
    {
        var packager = new ReportPackager();
        // The stream is disposed once unpacking returns, so the Report must be fully read from it
        // by then.
        using var stream = File.OpenRead(reportPath);
        return (Report)packager.UnpackageDocument(stream);
    }
}
