/*
 * Holds a text field that, when the API field has a non-blank default, writes that default into
 * Value at construction.
 */
using CEActValidation.Settings.ValidationRules;
using CECommon.Structures;


namespace CyteNix.Data.ImportBatch.FieldsViewModels;

public class ImportFieldTextboxViewModel : ImportFieldBaseViewModel
{
    public ImportFieldTextboxViewModel(ApiImportField field, ImportFieldsViewModel parent) : base(field, parent)
    {
        if (!string.IsNullOrWhiteSpace(field.DefaultValue))
        {
            Value = field.DefaultValue;
        }
    }
}
