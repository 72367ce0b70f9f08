/*
 * Exposes a checkbox field's text value as a bool. When the locator field is an OMR zone, the
 * mapping uses its configured true and false strings; otherwise it uses common false spellings.
 */
using CEActExtraction.Settings;
using CEActValidation.Settings;
using System;

namespace CyteNix.Data.Validation.FieldsViewModels
{
    public class FieldCheckboxViewModel : FieldBaseViewModel
    {
        public FieldCheckboxViewModel(ValidationField field, BaseFieldsViewModel parent) : base(field, parent)
        {
        }

        /// <summary>
        /// For an OMR zone field, true means ExtractionResult.Value equals ReturnValueTrue exactly.
        /// Otherwise the joined Value is false when blank, "0", or "false", "f" or "n" in any case,
        /// and true for anything else: "F" gives false, "yes" gives true.
        /// </summary>
        public bool BoolValue
        {
            get
            {
                if (Field.ExtractionResult.ExtractionField.LocatorField is ZoneLocatorOmrField zlof)
                {
                    return Field.ExtractionResult.Value.Equals(zlof.ReturnValueTrue);
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(Value) || Value.Equals("0") || Value.Equals("false", StringComparison.InvariantCultureIgnoreCase) || Value.Equals("f", StringComparison.InvariantCultureIgnoreCase) || Value.Equals("N", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return false;
                    }

                    return true;
                }
            }
            set
            {
                var lastValue = Value;
                // Writes ExtractionResult.Value only: either the OMR true or false string, or
                // bool.ToString(), which is "True" or "False".
                if (Field.ExtractionResult.ExtractionField.LocatorField is ZoneLocatorOmrField zlof)
                {
                    Field.ExtractionResult.Value = value ? zlof.ReturnValueTrue : zlof.ReturnValueFalse;
                }
                else
                {
                    Field.ExtractionResult.Value = value.ToString();
                }
            }
        }
    }
}
