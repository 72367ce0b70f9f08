/*
 * Supplies the report database connection string from configuration. The context argument does not
 * affect the result, so every report context gets the same string. It throws when no usable string
 * is found.
 */
using Microsoft.Extensions.Configuration;
using CyteNix.Data.Reporting;
using System;

namespace CyteNix.Services;

public sealed class ReportConnectionStringProvider : IReportConnectionStringProvider
{
    private readonly IConfiguration _configuration;

    public ReportConnectionStringProvider(IConfiguration configuration)
    {
        _configuration = configuration;
    }

    public string GetConnectionString(DynamicReportContext context)
    {
        var portalConnectionString = GetPortalConnectionString();
        if (string.IsNullOrWhiteSpace(portalConnectionString))
        {
            throw new InvalidOperationException("No report database connection string is configured.");
        }

        return portalConnectionString;
    }

    private string GetPortalConnectionString()
    {
        // The first non-null value wins, in the order written. A present but blank value still
        // ends the chain, and GetConnectionString then throws rather than trying the later names.
        return _configuration.GetConnectionString("0:connectionString") ??
            _configuration["ConnectionStrings:0:connectionString"] ??
            _configuration.GetConnectionString("Brateria") ??
            _configuration["ConnectionStrings:Brateria"] ??
            _configuration.GetConnectionString("DefaultConnection");
    }
}
