/*
 * Three field scopes, Batch, Document and DocumentProcess, numbered 0 to 2.
 */
namespace CyteNix.Data
{
    public enum FieldTypes
    {
        Batch,
        Document,
        DocumentProcess
    }
}
