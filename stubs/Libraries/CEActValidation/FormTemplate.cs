// Stand-in for the maker's CEActValidation library (not served here): the validation form template (tabs and the
// items on them), written from their callers in src/.
using CEActExtraction.Settings.ExtractionTypes;
using CEActValidation.Settings.ValidationRules;

namespace CEActValidation
{
    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right,
    }

    public class ValidationFormTemplate
    {
        public List<ValidationFormTab> Tabs { get; set; } = new();

        /// <summary>
        /// The table holding the named field, searched through tabs, expanders and combiners; null when none does.
        /// </summary>
        public ValidationFormTable GetFieldTable(string fieldName)
        {
            IEnumerable<ValidationFormBaseItem> All(IEnumerable<ValidationFormBaseItem> items) =>
                items.SelectMany(p => p is ValidationFormContainer c ? All(c.Items).Prepend(p) : new[] { p });
            return All(Tabs.SelectMany(p => p.Items)).OfType<ValidationFormTable>()
                .FirstOrDefault(p => p.Fields.Any(q => q.Name.Equals(fieldName, StringComparison.InvariantCultureIgnoreCase)));
        }
    }

    public class ValidationFormTab
    {
        public string Name { get; set; }

        public int TabWidth { get; set; }

        public List<ValidationFormBaseItem> Items { get; set; } = new();
    }

    public abstract class ValidationFormBaseItem
    {
        public string Name { get; set; }
    }

    public abstract class ValidationFormContainer : ValidationFormBaseItem
    {
        public List<ValidationFormBaseItem> Items { get; set; } = new();
    }

    /// <summary>
    /// An item showing a validation field of the same name.
    /// </summary>
    public abstract class ValidationFormField : ValidationFormBaseItem
    {
        public string LabelText { get; set; }

        public bool HasLabel => !string.IsNullOrWhiteSpace(LabelText);

        public HorizontalAlignment HorizontalContentAlignment { get; set; }
    }

    public class ValidationFormTextBox : ValidationFormField
    {
    }

    public class ValidationFormCheckbox : ValidationFormField
    {
    }

    public class ValidationFormCombobox : ValidationFormField
    {
    }

    public class ValidationFormLabel : ValidationFormBaseItem
    {
        public string Text { get; set; }
    }

    /// <summary>
    /// A button whose click runs the script's Button_Clicked with its Name.
    /// </summary>
    public class ValidationFormButton : ValidationFormBaseItem
    {
        public string Text { get; set; }

        public string Icon { get; set; } = "execute";
    }

    /// <summary>
    /// A button opening a lookup: LookupTypeObject is a ValidationFormLookupValidationRule or a database lookup.
    /// </summary>
    public class ValidationFormLookupButton : ValidationFormBaseItem
    {
        public string Text { get; set; }

        public string Icon { get; set; } = "search";

        public string DialogTitle { get; set; }

        public object LookupTypeObject { get; set; }
    }

    public class ValidationFormLookupValidationRule
    {
        public ValidationRuleLookup ValidationRule { get; set; }
    }

    public class ValidationFormLookupFieldVisibility
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }
    }

    /// <summary>
    /// Which lookup column (LookupName) fills which field (FieldName); instant-search fields start the search.
    /// </summary>
    public class ValidationFormLookupFieldMapping
    {
        public string FieldName { get; set; }

        public string LookupName { get; set; }

        public bool IsInstantSearch { get; set; }
    }

    public abstract class ValidationFormLookupBaseDatabase
    {
        public Guid DatabaseId { get; set; }

        public BaseDatabase Database { get; set; }

        public List<ValidationFormLookupFieldVisibility> FieldVisibilities { get; set; } = new();

        public List<ValidationFormLookupFieldMapping> FieldMappings { get; set; } = new();
    }

    public class ValidationFormLookupLocalDatabase : ValidationFormLookupBaseDatabase
    {
    }

    public class ValidationFormLookupRelationalDatabase : ValidationFormLookupBaseDatabase
    {
    }

    public class ValidationFormTableTextbox
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public bool IsReadOnly { get; set; }
    }

    /// <summary>
    /// A table whose columns are validation fields; row i is the i-th alternative of every column's result.
    /// </summary>
    public class ValidationFormTable : ValidationFormBaseItem
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public bool AllowEmptyTable { get; set; }

        public List<ValidationFormTableTextbox> Fields { get; set; } = new();
    }

    /// <summary>
    /// Items side by side; ColWidths holds their relative widths separated by ';'.
    /// </summary>
    public class ValidationFormCombiner : ValidationFormContainer
    {
        public string ColWidths { get; set; } = "";
    }

    public class ValidationFormExpander : ValidationFormContainer
    {
        public string Header { get; set; }

        public bool IsExpanded { get; set; } = true;
    }
}
