/*
 * One table row: an ordered list of cell view models plus a link back to its table, which holds
 * the selection. The row reports its first cell that still needs attention and picks a border
 * style from the selection and the state of its cells.
 */
using CEActValidation.Settings;
using System.Text.Json.Serialization;

namespace CyteNix.Data.Validation.FieldsViewModels
{
    public class FieldTableRowViewModel
    {
        public FieldTableRowViewModel()
        {
        }

        public FieldTableRowViewModel(ValidationField field, FieldTableViewModel table)
        {
            ParentTable = table;
        }
        [JsonIgnore]
        public FieldTableViewModel ParentTable { get; set; }
        [JsonIgnore]
        private List<FieldTableFieldViewModel>? fields;
        public List<FieldTableFieldViewModel> Fields
        {
            get
            {
                // The list is created on first access, so Fields is never null.
                if (fields == null)
                {
                    fields = [];
                }
                return fields;
            }
        }
        public FieldTableFieldViewModel FirstInvalidField
        {
            get
            {
                // A cell needs attention if it is invalid or modified, unless it is forced or
                // read-only.
                return Fields.FirstOrDefault(p => (p.IsValid == false || p.IsModified) && p.IsForced == false && p.IsReadOnly == false);
            }
        }
        public string Style
        {
            get
            {
                // Selection wins over cell state. An unselected row shows red if any cell is
                // modified or invalid (forced and read-only cells included) and green otherwise.
                if (ParentTable.SelectedRow == this)
                {
                    return "text-align: left; border: 1px solid #5A8DEE; margin-right: 8px;";
                }
                else
                {
                    if (Fields.Any(p => p.IsModified) || Fields.Any(p => p.IsValid == false))
                    {
                        return "text-align: left; margin-right: 8px; border: 1px solid Red;";
                    }
                    else
                    {
                        return "text-align: left; margin-right: 8px; border: 1px solid Green;";
                    }
                }
            }
        }
    }
}
