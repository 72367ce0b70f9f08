/*
 * Passes its field and parent straight to the base class and adds no behaviour of its own.
 */
using CEActValidation.Settings;
using System.Text.Json.Serialization;

namespace CyteNix.Data.Validation.FieldsViewModels
{
    public class FieldTextboxViewModel : FieldBaseViewModel
    {
        public FieldTextboxViewModel(ValidationField field, BaseFieldsViewModel parent) : base(field, parent)
        {

        }
    }
}
