/*
 * Three sources a lookup dialog can come from, numbered 0 to 2.
 */
namespace CyteNix.Data
{
    public enum LookupDialogOrigins
    {
        ValidationRule,
        Database,
        Script
    }
}
