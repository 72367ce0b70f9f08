/*
 * Turns API field descriptions into per-field view models and picks the kind from the validation
 * rule's runtime type. List rules become comboboxes. Date, regex and simple rules, and fields with
 * no rule, become textboxes. Any other rule type throws. Each field view model receives this
 * instance as its parent.
 */
using System.Collections.Generic;
using CECommon.Structures;
using CECommon.Interfaces;
using CEActValidation.Settings.ValidationRules;

namespace CyteNix.Data.ImportBatch.FieldsViewModels;

public class ImportFieldsViewModel
{
    public ImportFieldsViewModel() { }
    public ImportFieldsViewModel(ImportBatchViewModel parent) { }

    /// <summary>
    /// Created lazily by Fields, so it is never null once read through the property.
    /// </summary>
    protected List<ImportFieldBaseViewModel> fields;

    public List<ImportFieldBaseViewModel> Fields
    {
        get
        {
            if (fields == null)
            {
                fields = [];
            }
            return fields;
        }
    }

    internal void GenerateFields(List<ApiImportField> apiFields)
    {
        // Clearing first makes a repeat call replace the fields rather than append. If a later
        // field throws, Fields keeps only those built before it.
        Fields.Clear();
        foreach (var apiField in apiFields)
        {
            if (apiField.ValidationRule != null)
            {
                switch (apiField.ValidationRule)
                {
                    case ValidationRuleList _:
                        Fields.Add(new ImportFieldComboboxViewModel(apiField, this));
                        break;
                    case ValidationRuleDate _:
                        Fields.Add(new ImportFieldTextboxViewModel(apiField, this));
                        break;
                    case ValidationRuleRegex _:
                        Fields.Add(new ImportFieldTextboxViewModel(apiField, this));
                        break;
                    case ValidationRuleSimple _:
                        Fields.Add(new ImportFieldTextboxViewModel(apiField, this));
                        break;
                    default:
                        // Rejects rule types outside the four handled above, naming the type
                        // found.
                        throw new System.Exception($"Unhandled validation rule type: {apiField.ValidationRule.GetType()}");
                }

            }
            else
            {
                Fields.Add(new ImportFieldTextboxViewModel(apiField, this));
            }
        }
    }
}
