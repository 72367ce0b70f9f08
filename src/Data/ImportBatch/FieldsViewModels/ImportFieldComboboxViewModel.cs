/*
 * Presents a field whose choices come from a list validation rule as a combobox. The constructor
 * generates the rule's values, copies them into Items, and adds the extracted value if no item
 * matches it. It then preselects a default that matches by value or display text.
 * SelectedDisplayValue reads and writes through ExtractionResult: the getter returns its display
 * value, and the setter finds an item by display text and copies that item's value and display
 * text back. ValidateField keeps OrgValue in step with the display value and fills an empty Value
 * from it before running base validation.
 */
using System.Collections.ObjectModel;
using System.Linq;

using CECommon.Interfaces;
using CECommon.Structures;
using CEActValidation;
using CEActValidation.Settings.ValidationRules;

namespace CyteNix.Data.ImportBatch.FieldsViewModels;

public class ImportFieldComboboxViewModel : ImportFieldBaseViewModel
{
    private ObservableCollection<ValidationListItem> items;

    public ImportFieldComboboxViewModel(ApiImportField field, ImportFieldsViewModel parent) : base(field, parent)
    {
        if (Field.ValidationRule is ValidationRuleList settings)
        {
            // Runs before ValuesList is read on the next line, passing through the rule's
            // empty-field flag.
            settings.ListTypeObject.GenerateValues(null, null, settings.AllowEmptyField);
            settings.ListTypeObject.ValuesList.ForEach(p => Items.Add(p));

            // The comparison ignores case, so an extracted "abc" matches a list value "ABC" and no
            // extra item is added.
            if (!settings.ListTypeObject.ValuesList.Any(p => p.Value.Equals(ExtractionResult.Value, System.StringComparison.InvariantCultureIgnoreCase)))
            {
                Items.Add(new ValidationListItem(ExtractionResult.DisplayValue, ExtractionResult.Value));
            }

            if (!string.IsNullOrWhiteSpace(field.DefaultValue))
            {
                // This lookup is case-sensitive and accepts a match on either Value or
                // DisplayValue. The assignment below goes through the setter, which looks the item
                // up again by display text only.
                var defaultValue = Items.FirstOrDefault(p => p.Value.Equals(field.DefaultValue)||p.DisplayValue.Equals(field.DefaultValue));
                if (defaultValue != null)
                    SelectedDisplayValue = defaultValue.DisplayValue;
            }
        }
    }

    /// <summary>
    /// Null until the setter first runs, which stores the display value seen at that moment (null
    /// becomes ""). ValidateField later refreshes it.
    /// </summary>
    private string OrgValue { get; set; }

    public ValidationRuleList Settings
    {
        get
        {
            return Field.ValidationRule as ValidationRuleList;
        }
    }

    public ObservableCollection<ValidationListItem> Items
    {
        get
        {
            if (items == null)
            {
                items = [];
            }
            return items;
        }
    }

    /// <summary>
    /// Checks run in a fixed order: a selection overrides read-only, and read-only overrides
    /// validity. A read-only field that is not selected gets no class at all.
    /// </summary>
    public override string Class
    {
        get
        {
            if (IsSelection)
            {
                return "field-combobox-selected";
            }
            if (IsReadOnly)
            {
                return "";
            }
            if (IsValid)
            {
                return "field-combobox-valid";
            }
            return "field-combobox-invalid";
        }
        set
        {
            base.Class = value;
        }
    }

    public string SelectedDisplayValue
    {
        get
        {
            // If the current display text is not listed and Value is non-blank, it is appended so
            // the combobox can still show it.
            if (!Items.Any(p => p.DisplayValue.Equals(ExtractionResult.DisplayValue, System.StringComparison.InvariantCultureIgnoreCase))
                && !string.IsNullOrWhiteSpace(Value))
            {
                Items.Add(new ValidationListItem(ExtractionResult.DisplayValue, ExtractionResult.Value));
            }
            return ExtractionResult.DisplayValue;
        }
        set
        {
            // Assigned only on the first set, because later sets find it non-null.
            OrgValue ??= ExtractionResult.DisplayValue ?? "";
            var index = Items.ToList().FindIndex(p => p.DisplayValue.Equals(value, System.StringComparison.InvariantCultureIgnoreCase));
            if (index != -1)
            {
                // The field is flagged as modified only when both the value and the display text
                // differ from the chosen item.
                if (!ExtractionResult.Value.Equals(Items[index].Value, System.StringComparison.InvariantCultureIgnoreCase) &&
                    !ExtractionResult.DisplayValue.Equals(Items[index].DisplayValue, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    ExtractionResult.IsValidationModified = true;
                }
                ExtractionResult.Value = Items[index].Value;
                // First() needs at least one alternative. The display text falls back to the
                // item's value when it is null.
                ExtractionResult.Alternatives.First().DisplayValue = Items[index].DisplayValue ?? Items[index].Value;
            }
            else if (string.IsNullOrWhiteSpace(value))
            {
                // Blank input clears both the value and the first alternative's display text.
                ExtractionResult.Value = "";
                ExtractionResult.Alternatives.First().DisplayValue = "";
            }
            else
            {
                // Any non-blank text that matches no item's display text throws.
                throw new System.Exception("qsdqs");
            }
        }
    }

    public ComboboxContentTypes ContentType { get; internal set; }

    internal override void ValidateField()
    {
        // Refreshes OrgValue when it is blank but the display value is not, or when the two differ
        // (case-sensitive).
        if ((string.IsNullOrWhiteSpace(OrgValue) && !string.IsNullOrWhiteSpace(ExtractionResult.DisplayValue)) || OrgValue?.Equals(ExtractionResult.DisplayValue) == false)
        {
            OrgValue = ExtractionResult.DisplayValue;
        }
        // Lets a field that has only display text pass base validation with that text as its
        // value.
        if (string.IsNullOrWhiteSpace(ExtractionResult.Value) && !string.IsNullOrWhiteSpace(ExtractionResult.DisplayValue))
        {
            ExtractionResult.Value = ExtractionResult.DisplayValue;
        }
        base.ValidateField();
    }
}
