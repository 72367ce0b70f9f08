// Stand-in for the maker's CEActValidation library (not served here): the validation rules an import field carries, written from their callers in src/.
// A rule is read from its ValidationRules/ValidationRule entry of a project file (format: CEImport/Settings/ProjectSettingsXml.cs) by its Type:
//   <ValidationRule Id="{guid}" Name="..." Type="Simple" AllowEmptyField="false" MinLength="2" MaxLength="10" />
//   <ValidationRule Id="{guid}" Name="..." Type="Regex" Pattern="^[0-9]+$" />
//   <ValidationRule Id="{guid}" Name="..." Type="Date" Format="dd-MM-yyyy" />
//   <ValidationRule Id="{guid}" Name="..." Type="List"><Item Value="..." DisplayValue="..." /></ValidationRule>
// An empty value is valid only with AllowEmptyField="true"; the other attributes are optional.
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;
using CECommon;
using CEActExtraction.Settings;
using CECommon.Interfaces;
using CECommon.Structures;
using CEImport;

namespace CEActValidation.Settings.ValidationRules
{
    public abstract partial class ValidationRuleBase
    {
        public bool AllowEmptyField { get; set; }

        /// <summary>
        /// Checks the value of the alternative at index, marks that alternative valid or invalid with the reason, and returns the outcome.
        /// </summary>
        public IValidationRuleResult Execute(WorkflowDocument document, ExtractionResult result, int index, IProgress<ProgressMessage> progress,
            CancellationToken cancellationToken, SrcApplications application, BaseDocumentProcess docProcess, object settings = null)
        {
            IAlternative alternative = result.Alternatives[index];
            string error = string.IsNullOrEmpty(alternative.Value) ? (AllowEmptyField ? null : "A value is required") : Check(alternative.Value);
            alternative.IsValidationRuleValid = error == null;
            alternative.ErrDescription = error ?? "";
            return new ValidationRuleResult { IsValidAll = error == null, ErrDescription = error ?? "" };
        }

        /// <summary>
        /// Returns why the value (not empty) is invalid, or null when it is valid; rules that only tell IsValid give their Message.
        /// </summary>
        protected virtual string Check(string value) => IsValid(value) ? null : Message;

        internal static ValidationRuleBase FromXml(XmlElement e)
        {
            ValidationRuleBase rule = e.GetAttribute("Type") switch
            {
                "List" => new ValidationRuleList { ListTypeObject = new ValidationListType { Values = e.SelectNodes("Item").Cast<XmlElement>().Select(i => new ValidationListItem(i.GetAttribute("DisplayValue"), i.GetAttribute("Value"))).ToList() } },
                "Date" => new ValidationRuleDate { Format = e.GetAttribute("Format") },
                "Regex" => new ValidationRuleRegex { Pattern = e.GetAttribute("Pattern") },
                "Simple" => new ValidationRuleSimple { MinLength = int.TryParse(e.GetAttribute("MinLength"), out int min) ? min : 0, MaxLength = int.TryParse(e.GetAttribute("MaxLength"), out int max) ? max : 0 },
                string type => throw new Exception($"Validation rule '{e.GetAttribute("Name")}' has an unknown type '{type}'"),
            };
            rule.AllowEmptyField = e.GetAttribute("AllowEmptyField") == "true";
            return rule;
        }
    }

    /// <summary>
    /// The value must be a date in Format (any date the current culture reads, without Format).
    /// </summary>
    public partial class ValidationRuleDate : ValidationRuleBase
    {
        public string Format { get; set; }

        protected override bool IsValid(string value) => Check(value) == null;

        protected override string Check(string value)
        {
            bool ok = string.IsNullOrEmpty(Format) ? DateTime.TryParse(value, out _) : DateTime.TryParseExact(value, Format, CultureInfo.InvariantCulture, DateTimeStyles.None, out _);
            return ok ? null : $"'{value}' is not a date" + (string.IsNullOrEmpty(Format) ? "" : $" ({Format})");
        }
    }

    /// <summary>
    /// The value must match Pattern.
    /// </summary>
    public partial class ValidationRuleRegex : ValidationRuleBase
    {
        public string Pattern { get; set; }

        protected override bool IsValid(string value) => Check(value) == null;

        protected override string Check(string value)
        {
            return Regex.IsMatch(value, Pattern) ? null : $"'{value}' does not match {Pattern}";
        }
    }

    /// <summary>
    /// The value must be MinLength to MaxLength characters long (0: no limit).
    /// </summary>
    public partial class ValidationRuleSimple : ValidationRuleBase
    {
        public int MinLength { get; set; }

        public int MaxLength { get; set; }

        protected override bool IsValid(string value) => Check(value) == null;

        protected override string Check(string value)
        {
            if (value.Length < MinLength)
                return $"At least {MinLength} characters are required";
            return MaxLength > 0 && value.Length > MaxLength ? $"At most {MaxLength} characters are allowed" : null;
        }
    }
}
