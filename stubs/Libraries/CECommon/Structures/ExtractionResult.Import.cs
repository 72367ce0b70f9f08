// Stand-in for the maker's CECommon library (not served here): an extraction result with its alternatives and a value-list item, as the import fields use them, written from their callers in src/.
using CECommon.Interfaces;

namespace CECommon.Structures
{
    /// <summary>
    /// The value of one field: its alternatives, the first of which holds the value shown and its validation state.
    /// </summary>
    public partial class ExtractionResult
    {
        public List<IAlternative> Alternatives { get; set; } = new() { new Alternative() };

        public ExtractionField ExtractionField { get; set; } = new();

        public string Value
        {
            get => Alternatives.First().Value;
            set => Alternatives.First().Value = value;
        }

        public string DisplayValue => Alternatives.First().DisplayValue;

        public string ErrDescription => Alternatives.First().ErrDescription;

        /// <summary>
        /// Valid unless the rule found the value invalid; a value no rule checked counts as valid.
        /// </summary>
        public bool IsValidationValid => Alternatives.First().IsValidationRuleValid != false;

        public bool IsValidationFieldIgnored { get; set; }

        public bool IsValidationModified { get; set; }
    }

    public partial class Alternative : IAlternative
    {
        public string Value { get; set; } = "";

        public string DisplayValue { get; set; } = "";

        public bool? IsValidationRuleValid { get; set; }

        public string ErrDescription { get; set; } = "";
    }

    /// <summary>
    /// The field an extraction result was found for; LocatorField is the locator that found it.
    /// </summary>
    public partial class ExtractionField
    {
        public object LocatorField { get; set; }
    }

    /// <summary>
    /// One entry of a value list: the text shown and the value stored.
    /// </summary>
    public class ValidationListItem
    {
        public ValidationListItem(string displayValue, string value)
        {
            DisplayValue = displayValue;
            Value = value;
        }

        public string DisplayValue { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// A progress report of a running rule.
    /// </summary>
    public class ProgressMessage
    {
    }
}
