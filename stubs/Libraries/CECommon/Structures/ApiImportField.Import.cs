// Stand-in for the maker's CECommon library (not served here): the API import field, written from its callers in src/.
// Read from an AccountSetting's ApiImportField element of a project file (format: CEImport/Settings/ProjectSettingsXml.cs).
using System.Xml;
using CEActValidation.Settings;
using CEActValidation.Settings.ValidationRules;

namespace CECommon.Structures
{
    /// <summary>
    /// A field an import through the API or the upload screen may fill, checked by its validation rule.
    /// </summary>
    public class ApiImportField
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string DefaultValue { get; set; }

        public bool IsReadOnly { get; set; }

        public ValidationRuleBase ValidationRule { get; set; }

        /// <summary>
        /// The ValidationRule attribute names the Id of a rule of the loaded project's ValidationRules.
        /// </summary>
        internal static ApiImportField FromXml(XmlElement e)
        {
            var rule = ValidationRulesCollection.ValidationRules.FirstOrDefault(p => p.Id.ToString() == e.GetAttribute("ValidationRule"));
            return new ApiImportField
            {
                Name = e.GetAttribute("Name"),
                Description = e.GetAttribute("Description"),
                DefaultValue = e.GetAttribute("DefaultValue"),
                IsReadOnly = e.GetAttribute("IsReadOnly") == "true",
                ValidationRule = rule == null ? null : ValidationRuleBase.FromXml(rule.Xml),
            };
        }
    }
}
