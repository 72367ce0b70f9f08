/*
 * Batch view contract: dialog visibility flags, error message text, and a getter-only
 * FieldCollInfo list whose contents stay mutable.
 */
using System.Collections.Generic;
namespace CyteNix.Data
{
    public interface IBatchViewModel
    {
        bool IsShowBatchFieldsCollectionDialog { get; set; }
        bool IsShowDocumentFieldsCollectionDialog { get; set; }
        List<FieldCollInfo> FieldInfoCollection { get; }
        bool IsShowBatchErrorDialog { get; set; }
        string BatchErrorMessage { get; set; }
    }
}
