// Stand-in for the maker's CEActValidation library (not served here): the validation rules and field formatters the
// validation screen runs, written from their callers in src/. Project file entries (format:
// CEImport/Settings/ProjectSettingsXml.cs):
//   <ValidationRule Id="{guid}" Name="..." Type="List" Values="EUR;USD" AllowEmpty="false" Restricted="true" Message="..." />
//   <ValidationRule Id="{guid}" Name="..." Type="Lookup" Database="{database guid}" Caption="..." RequireWildcard="false" Message="...">
//     <Field Name="column" DisplayName="..." VisibleIndex="1" />
//   </ValidationRule>
//   <FieldFormatter Id="{guid}" Name="..." Type="Trim|Upper|Lower" />
using System.Xml;
using CECommon;
using CECommon.Interfaces;
using CECommon.Structures;
using CEActExtraction.Settings.ExtractionTypes;

namespace CEActValidation.Settings.ValidationRules
{
    public class ValidationRuleResult : IValidationRuleResult
    {
        public bool IsValidAll { get; set; }

        public string ErrDescription { get; set; }
    }

    /// <summary>
    /// A rule checking each value on its own; a refused value gets the rule's Message.
    /// </summary>
    public abstract partial class ValidationRuleBase
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Message { get; set; }

        protected abstract bool IsValid(string value);

        /// <summary>
        /// Checks every alternative of the result and marks it; valid when each is (a required empty value is not).
        /// </summary>
        public IValidationRuleResult Execute(WorkflowDocument doc, IExtractionResult result, int alternativeIndex, IProgress<ProgressMessage> progress,
            CancellationToken ct, SrcApplications source, IDocumentProcess docProcess, object context = null)
        {
            foreach (var alternative in result.Alternatives)
            {
                Mark(alternative, IsValid(alternative.Value ?? ""));
            }
            return Result(result.Alternatives);
        }

        protected void Mark(IAlternative alternative, bool valid)
        {
            alternative.IsValidationRuleValid = valid;
            alternative.ErrDescription = valid ? "" : Message;
        }

        protected IValidationRuleResult Result(IEnumerable<IAlternative> alternatives)
        {
            var invalid = alternatives.FirstOrDefault(p => !p.IsValidationValid);
            return new ValidationRuleResult { IsValidAll = invalid == null, ErrDescription = invalid?.ErrDescription ?? "" };
        }

        /// <summary>
        /// The rule of a ValidationRules/ValidationRule entry of the loaded projects, null when there is none.
        /// </summary>
        public static ValidationRuleBase Get(Guid id)
        {
            var entry = ValidationRulesCollection.ValidationRules.FirstOrDefault(p => p.Id == id);
            if (entry == null)
            {
                return null;
            }
            XmlElement xml = entry.Xml;
            ValidationRuleBase rule = xml.GetAttribute("Type") switch
            {
                "List" => new ValidationRuleList(xml),
                "Lookup" => new ValidationRuleLookup(xml),
                var type => throw new NotSupportedException($"Validation rule type '{type}' is not served here"),
            };
            rule.Id = id;
            rule.Name = entry.Name;
            rule.Message = xml.GetAttribute("Message");
            return rule;
        }
    }

    /// <summary>
    /// The values a list rule offers.
    /// </summary>
    public class ValidationListType
    {
        public List<ValidationListItem> Values { get; set; } = new();

        public List<ValidationListItem> ValuesList { get; set; } = new();

        /// <summary>
        /// Fills ValuesList with the values, led by an empty one when empty values are allowed.
        /// </summary>
        public void GenerateValues(WorkflowDocument doc, IDocumentProcess docProcess, bool allowEmpty)
        {
            ValuesList = (allowEmpty ? new[] { new ValidationListItem("") } : Array.Empty<ValidationListItem>()).Concat(Values).ToList();
        }
    }

    /// <summary>
    /// A value must be one of the list's (by value or display value, ignoring case), or empty when allowed.
    /// </summary>
    public class ValidationRuleList : ValidationRuleBase
    {
        public ValidationRuleList()
        {
        }

        public ValidationRuleList(XmlElement xml)
        {
            ListTypeObject.Values = xml.GetAttribute("Values").Split(';', StringSplitOptions.RemoveEmptyEntries).Select(p => new ValidationListItem(p.Trim())).ToList();
            AllowEmptyField = xml.GetAttribute("AllowEmpty") == "true";
            IsRestricted = xml.GetAttribute("Restricted") == "true";
        }

        public ValidationListType ListTypeObject { get; set; } = new();

        /// <summary>
        /// A value taken from the page is checked against the list at once.
        /// </summary>
        public bool IsRestricted { get; set; }

        protected override bool IsValid(string value)
        {
            return (AllowEmptyField && string.IsNullOrWhiteSpace(value))
                || ListTypeObject.Values.Any(p => value.Equals(p.Value, StringComparison.InvariantCultureIgnoreCase) || value.Equals(p.DisplayValue, StringComparison.InvariantCultureIgnoreCase));
        }

        public IValidationRuleResult ValidateAlternatives(WorkflowDocument doc, IExtractionResult result, IAlternative alternative, object context, IDocumentProcess docProcess,
            IProgress<ProgressMessage> progress, CancellationToken ct, ValidationSettings settings)
        {
            Mark(alternative, IsValid(alternative.Value ?? ""));
            return Result(new[] { alternative });
        }
    }

    public class ValidationRuleLookupField
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public int VisibleIndex { get; set; }
    }

    /// <summary>
    /// The values of the fields searching on this rule's columns must be found together in one row of its database.
    /// </summary>
    public class ValidationRuleLookup : ValidationRuleBase, IValidationRuleMulti
    {
        public ValidationRuleLookup()
        {
        }

        public ValidationRuleLookup(XmlElement xml)
        {
            DatabaseId = Guid.Parse(xml.GetAttribute("Database"));
            Database = BaseDatabase.Get(DatabaseId);
            DialogCaption = xml.GetAttribute("Caption");
            IsRequireWildcard = xml.GetAttribute("RequireWildcard") == "true";
            Fields = xml.SelectNodes("Field").Cast<XmlElement>().Select(e => new ValidationRuleLookupField
            {
                Name = e.GetAttribute("Name"),
                DisplayName = e.HasAttribute("DisplayName") ? e.GetAttribute("DisplayName") : e.GetAttribute("Name"),
                VisibleIndex = int.TryParse(e.GetAttribute("VisibleIndex"), out var i) ? i : 1,
            }).ToList();
        }

        public Guid DatabaseId { get; set; }

        public BaseDatabase Database { get; set; }

        public string DialogCaption { get; set; }

        public bool IsRequireWildcard { get; set; }

        public List<ValidationRuleLookupField> Fields { get; set; } = new();

        /// <summary>
        /// A value alone is valid when some cell of the database holds it.
        /// </summary>
        protected override bool IsValid(string value)
        {
            return Rows().Any(row => row.Contains(value, StringComparer.InvariantCultureIgnoreCase));
        }

        public IValidationRuleResult ExecuteMulti(WorkflowDocument doc, List<IExtractionResult> results, IDocumentProcess docProcess, int alternativeIndex,
            IProgress<ProgressMessage> progress, CancellationToken ct, ValidationSettings settings, int tableRowIndex = -1)
        {
            int index = tableRowIndex >= 0 ? tableRowIndex : alternativeIndex;
            var searched = settings.DocumentValFields.Concat(settings.BatchValFields)
                .Select(f => (Field: f, RuleField: f.ValidationRule?.Id == Id ? f.ValidationRuleField : f.ValidationRule2?.Id == Id ? f.ValidationRuleField2 : null))
                .Where(p => p.RuleField != null && p.RuleField.IsSearch && p.Field.ExtractionResult != null && results.Contains(p.Field.ExtractionResult)
                    && p.Field.ExtractionResult.Alternatives.Count > index)
                .Select(p => (Alternative: p.Field.ExtractionResult.Alternatives[index], p.RuleField.Name))
                .ToList();
            var (columns, rows) = LocalDatabase.Read(ConnectionString(docProcess, settings), ((LocalDatabase)Database).Delimiter);
            bool found = rows.Any(row => searched.All(s =>
            {
                int column = Array.FindIndex(columns, c => c.Equals(s.Name, StringComparison.InvariantCultureIgnoreCase));
                return column >= 0 && column < row.Length && row[column].Equals(s.Alternative.Value ?? "", StringComparison.InvariantCultureIgnoreCase);
            }));
            searched.ForEach(p => Mark(p.Alternative, found));
            return Result(searched.Select(p => p.Alternative));
        }

        private List<string[]> Rows()
        {
            return LocalDatabase.Read(ConnectionString(null, null), ((LocalDatabase)Database).Delimiter).Rows;
        }

        /// <summary>
        /// A relative file name is taken from the folder of the rule's project file. Relational databases are
        /// servers this program does not reach.
        /// </summary>
        private string ConnectionString(IDocumentProcess docProcess, ValidationSettings settings)
        {
            if (Database is not LocalDatabase)
            {
                throw new NotSupportedException("Lookups in relational databases are not served here");
            }
            var entry = ValidationRulesCollection.ValidationRules.First(p => p.Id == Id);
            var project = CEActRouting.Settings.ProjectsCollection.GetItem(entry.ProjectId);
            return Path.Combine(Path.GetDirectoryName(project.ProjectPath), Database.ConnectionString);
        }
    }

    /// <summary>
    /// Changes the values of a result: Trim, Upper or Lower.
    /// </summary>
    public class FieldFormatter
    {
        public string Type { get; set; }

        public bool Execute(WorkflowDocument doc, IExtractionResult result, int alternativeIndex, IProgress<ProgressMessage> progress, CancellationToken ct, SrcApplications source)
        {
            foreach (var alternative in result.Alternatives)
            {
                var value = alternative.Value ?? "";
                alternative.Value = Type switch
                {
                    "Trim" => value.Trim(),
                    "Upper" => value.ToUpperInvariant(),
                    "Lower" => value.ToLowerInvariant(),
                    _ => throw new NotSupportedException($"Field formatter type '{Type}' is not served here"),
                };
            }
            return true;
        }

        /// <summary>
        /// The formatter of a FieldFormatters/FieldFormatter entry of the loaded projects, null when there is none.
        /// </summary>
        public static FieldFormatter Get(Guid id)
        {
            var entry = FieldFormattersCollection.FieldFormatters.FirstOrDefault(p => p.Id == id);
            return entry == null ? null : new FieldFormatter { Type = entry.Xml.GetAttribute("Type") };
        }
    }
}

namespace CEActValidation.Settings.ValidationRules
{
    /// <summary>
    /// Whether a combobox shows a list's values or free text.
    /// </summary>
    public enum ComboboxContentTypes
    {
        List,
        Text,
    }
}
