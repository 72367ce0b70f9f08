/*
 * Two reporting contexts; PortalReporting is 0 and the default value.
 */
namespace CyteNix.Data.Reporting
{
    public enum DynamicReportContext
    {
        PortalReporting, 
        InventoryReporting
    }
}
