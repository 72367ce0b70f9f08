/*
 * Five report parameter value types, with String first as the default 0.
 */
namespace CyteNix.Data.Reporting
{
    public enum DynamicReportParameterType
    {
        String, 
        Integer, 
        Float, 
        DateTime, 
        Boolean
    }
}
