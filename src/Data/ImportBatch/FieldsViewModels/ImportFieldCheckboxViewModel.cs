/*
 * Presents an import field as a checkbox. For OMR zone locator fields it compares against, and
 * writes, that locator's configured true and false strings. For other fields it treats a few
 * common false spellings as false and writes bool.ToString().
 */
using System;
using CEActExtraction.Settings;
using CECommon.Structures;

namespace CyteNix.Data.ImportBatch.FieldsViewModels
{
  public class ImportFieldCheckboxViewModel : ImportFieldBaseViewModel
  {
    public ImportFieldCheckboxViewModel(ApiImportField field, ImportFieldsViewModel parent) : base(field, parent)
    {
    }

    public bool BoolValue
    {
      get
      {
        if (ExtractionResult.ExtractionField.LocatorField is ZoneLocatorOmrField loc)
        {
          // An OMR field is true only on an exact match with ReturnValueTrue. Any other string,
          // including ReturnValueFalse, reads as false.
          return ExtractionResult.Value.Equals(loc.ReturnValueTrue);
        }
        
        // Empty text, "0", "false", "f" and "n" are false, with the last three compared
        // case-insensitively. Everything else, for example "yes" or "1", is true.
        if (string.IsNullOrWhiteSpace(Value) ||
            Value.Equals("0") || Value.Equals("false", StringComparison.InvariantCultureIgnoreCase) ||
            Value.Equals("f", StringComparison.InvariantCultureIgnoreCase) ||
            Value.Equals("N", StringComparison.InvariantCultureIgnoreCase))
        {
          return false;
        }

        return true;
      }
      set{
        if (ExtractionResult.ExtractionField.LocatorField is ZoneLocatorOmrField loc)
        {
          ExtractionResult.Value = value ? loc.ReturnValueTrue : loc.ReturnValueFalse;
        }
        else
        {
          // This writes "True" or "False". The getter reads "False" back as false through the
          // case-insensitive "false" comparison.
          ExtractionResult.Value = value.ToString();
        }
      } 
    }
  }
}
