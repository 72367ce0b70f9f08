/*
 * Drives a combobox field whose choices come from a list validation rule, keeping the field's
 * extraction result in step with the chosen item. When the rule is a list rule, the constructor
 * and RefreshItems fill Items from values generated for the parent's document and process;
 * otherwise a before-drop-down script runs and the selection is reapplied. SelectedDisplayValue
 * reads and writes the extraction result, and its first write captures OrgValue so ValidateField
 * can tell when the value changed and run the after-changed script. Restricted lists re-validate
 * the first alternative after every value update.
 */
namespace CyteNix.Data.Validation.FieldsViewModels
{
    using CECommon.Interfaces;
    using CECommon.Structures;
    using CEActValidation;
    using CEActValidation.Settings.ValidationRules;
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;

    public class FieldComboboxViewModel : FieldBaseViewModel
    {
        private ObservableCollection<ValidationListItem>? items;

        public FieldComboboxViewModel(CEActValidation.Settings.ValidationField field, BaseFieldsViewModel parent) : base(field, parent)
        {
            // Settings is null when the field's rule is not a list rule, so no items are loaded
            // and no script runs at construction.
            if (Settings != null)
            {
                RefreshItems();
            }
        }

        /// <summary>
        /// Null until SelectedDisplayValue is first set; afterwards it holds the display value last
        /// seen by ValidateField.
        /// </summary>
        private string? OrgValue { get; set; }

        public new ValidationRuleList? Settings => Field.ValidationRule as ValidationRuleList;

        public ObservableCollection<ValidationListItem> Items
        {
            get { return items ??= new ObservableCollection<ValidationListItem>(); }
        }

        public override string? Class
        {
            get
            {
                // Selection styling wins over read-only, and read-only wins over validity.
                if (IsSelection) return "field-combobox-selected";
                if (IsReadOnly) return "";
                return IsValid ? "field-combobox-valid" : "field-combobox-invalid";
            }
            set
            {
                base.Class = value;
            }
        }

        public void RefreshItems()
        {
            if (Settings != null)
            {
                // The parent must be a FieldsViewModel; otherwise the null-forgiving cast fails
                // with a NullReferenceException.
                Settings.ListTypeObject.GenerateValues((Parent as FieldsViewModel)!.Document, (Parent as FieldsViewModel)!.DocProcess, Settings.AllowEmptyField);
                Items.Clear();
                Settings.ListTypeObject.ValuesList.ForEach(p => Items.Add(p));
            }
            else
            {
                // The script may change Items or the selection, so the earlier display value is
                // written back and matched again; if it no longer matches and is not blank, the
                // setter leaves the result untouched.
                string BeforeRefresh = SelectedDisplayValue!;
                Parent.BaseParent.ScriptEventHelper.ProcessBeforeComboBoxDropDown((Parent as FieldsViewModel)!.Document, this, (Parent as FieldsViewModel)!.Settings.Name!);
                SelectedDisplayValue = BeforeRefresh;
            }
        }
        public string? SelectedDisplayValue
        {
            get
            {
                // Reading has a side effect: when no item matches the current display value
                // (ignoring case) and Value is not blank, that value is added. Example: display
                // "ACME" with items "Foo" and "Bar" adds an "ACME" item.
                if (Items.Any(p => !string.IsNullOrWhiteSpace(p.DisplayValue) && p.DisplayValue.Equals(Field.ExtractionResult.DisplayValue, StringComparison.OrdinalIgnoreCase)) == false && !string.IsNullOrWhiteSpace(Value))
                {
                    // add missing present item
                    Items.Add(new ValidationListItem(Field.ExtractionResult.DisplayValue, Field.ExtractionResult.Value));
                }
                return Field.ExtractionResult.DisplayValue;
            }
            set
            {
                if (OrgValue == null)
                {
                    OrgValue = Field.ExtractionResult.DisplayValue ?? "";
                }
                // Takes the first item whose display value matches the input, ignoring case.
                int iIndex = Items.ToList().FindIndex(p => !string.IsNullOrWhiteSpace(p.DisplayValue) && p.DisplayValue.Equals(value, StringComparison.OrdinalIgnoreCase));
                if (iIndex != -1)
                {
                    // The modified flag is set only when both value and display differ. Example:
                    // result ("01", "Jan") choosing item ("01", "January") keeps the flag
                    // unchanged because the values match.
                    if (!Field.ExtractionResult.Value.Equals(Items[iIndex].Value, StringComparison.OrdinalIgnoreCase) &&
                        !Field.ExtractionResult.DisplayValue.Equals(Items[iIndex].DisplayValue, StringComparison.OrdinalIgnoreCase))
                    {
                        Field.ExtractionResult.IsValidationModified = true;
                    }
                    Field.ExtractionResult.Value = Items[iIndex].Value;
                    // Falls back to the item's value when it has no display value; First throws if
                    // there are no alternatives.
                    Field.ExtractionResult.Alternatives.First()!.DisplayValue = Items[iIndex].DisplayValue ?? Items[iIndex].Value;
                }
                else if (String.IsNullOrWhiteSpace(value))
                {
                    // Blank input clears the result, while non-blank text that matches no item is
                    // ignored.
                    Field.ExtractionResult.Value = "";
                    Field.ExtractionResult.Alternatives.First()!.DisplayValue = "";
                }
            }
        }
        public ComboboxContentTypes ContentType { get; internal set; }
        public override void UpdateFieldValue(string value, double x1, double y1, double width, double height,
                                              int pageIndex, int mediaIndex)
        {
            base.UpdateFieldValue(value, x1, y1, width, height, pageIndex, mediaIndex);
            // Runs only for list rules marked restricted.
            if (Settings?.IsRestricted ?? false)
            {
                ValidateRestrictedSelection();
            }
        }
        private void ValidateRestrictedSelection()
        {
            IAlternative? alternative = Field.ExtractionResult.Alternatives.FirstOrDefault();
            if (alternative == null) return;
            try
            {
                FieldsViewModel? fieldsVM = Parent as FieldsViewModel;
                // Only the first alternative is checked, with a fresh progress reporter and no
                // cancellation.
                IValidationRuleResult result = Settings!.ValidateAlternatives(
                    fieldsVM?.Document, Field.ExtractionResult, alternative, null, fieldsVM?.DocProcess,
                    new Progress<CECommon.Structures.ProgressMessage>(), System.Threading.CancellationToken.None,
                    fieldsVM?.Settings);
                alternative.IsValidationRuleValid = result.IsValidAll;
                alternative.ErrDescription = result.IsValidAll ? "" : result.ErrDescription;
            }
            catch (Exception ex)
            {
                // A failing rule marks the alternative invalid with the exception message instead
                // of propagating.
                alternative.IsValidationRuleValid = false;
                alternative.ErrDescription = ex.Message;
            }
        }
        internal override async Task<bool> ValidateField(CECommon.Interfaces.IDocumentProcess? docProcess, bool moveToNextField = true)
        {
            // script after field changed even if not blur
            if ((String.IsNullOrWhiteSpace(OrgValue) && !String.IsNullOrWhiteSpace(Field.ExtractionResult.DisplayValue)) ||
                OrgValue?.Equals(Field.ExtractionResult.DisplayValue) == false)
            {
                OrgValue = Field.ExtractionResult.DisplayValue;
                Parent.BaseParent.ScriptEventHelper.ProcessAfterFieldChanged((Parent as FieldsViewModel)!.Document, Field.ExtractionResult, (Parent as FieldsViewModel)!.Settings.Name!);
            }

            // Typed text that matched no item still gets a value, copied from the display value
            // before base validation.
            if (String.IsNullOrWhiteSpace(Field.ExtractionResult.Value) && !String.IsNullOrWhiteSpace(Field.ExtractionResult.DisplayValue))
            {
                Field.ExtractionResult.Value = Field.ExtractionResult.DisplayValue;
            }

            await base.ValidateField(docProcess, moveToNextField);

            return true;
        }
    }
}
