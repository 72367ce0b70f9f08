/*
 * Two report export formats; Pdf is 0 and therefore the default.
 */
namespace CyteNix.Data.Reporting
{
    public enum DynamicReportExportFormat
    {
        Pdf, 
        Excel
    }
}
