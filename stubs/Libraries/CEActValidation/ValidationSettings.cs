// Stand-in for the maker's CEActValidation library (not served here): the validation settings profile, its fields
// and form, written from their callers in src/. A profile is a Profiles/Validation entry of a project file (format:
// CEImport/Settings/ProjectSettingsXml.cs), read by ProfilesCollection:
//   <Validation Id="{guid}" Name="..." ProfileType="Batch|Mapped" CloseBatchDialogLogic="ShowDialog|AutoClose|ShowWithReference"
//               PartialRelease="false" BatchHeader="{ProcessId} {InvoiceNumber}" DocumentCaption1="..." DocumentCaption2="..." DocumentCaption3="...">
//     <Field Name="Amount" Label="Amount" Type="TextBox|CheckBox|ComboBox" Tab="Main" Required="true" ReadOnly="false" Visible="true"
//            AlwaysValid="false" Rule="{rule guid}" RuleField="column" Search="true" Replace="true" Formatter="{formatter guid}" />
//     <BatchField ... the same attributes ... />
//     <Label Text="..." Tab="Main" />
//     <Button Name="..." Text="..." Icon="execute" Tab="Main" />
//     <LookupButton Name="..." Text="..." Icon="search" Rule="{lookup rule guid}" Tab="Main" />
//     <LookupButton Name="..." Text="..." Database="{database guid}" DialogTitle="..." Tab="Main">
//       <Map Field="Customer" Column="Name" InstantSearch="true" />
//     </LookupButton>
//     <Mapping DocumentType="Invoice" Profile="{guid of another Validation profile}" />
//   </Validation>
// Items go on the document form's tabs (named by Tab, "Main" when missing) in file order; batch fields on the batch form.
using System.Xml;
using CECommon.Interfaces;
using CECommon.Settings;
using CEActExtraction.Settings.ExtractionTypes;
using CEActValidation.Settings.ValidationRules;

namespace CEActValidation.Settings
{
    public enum DesignFieldTypes
    {
        TextBox,
        CheckBox,
        ComboBox,
    }

    /// <summary>
    /// Batch (= SingleProfile): one profile for every document; Mapped: a profile per document type.
    /// </summary>
    public enum ValidationProfileTypes
    {
        Batch = 0,
        SingleProfile = 0,
        Mapped = 1,
    }

    public enum CloseBatchDialogLogic
    {
        ShowDialog,
        AutoClose,
        ShowWithReference,
    }

    /// <summary>
    /// The column of a lookup rule a field searches on (IsSearch) or is filled from (IsReplace).
    /// </summary>
    public class ValidationRuleField
    {
        public string Name { get; set; }

        public bool IsSearch { get; set; }

        public bool IsReplace { get; set; }
    }

    public class ValidationField
    {
        public string Name { get; set; }

        public DesignFieldTypes DesignFieldType { get; set; }

        public bool IsVisible { get; set; } = true;

        public bool IsReadOnly { get; set; }

        public bool IsRequired { get; set; }

        public bool IsAlwaysValid { get; set; }

        public bool IsConfirmUntrained { get; set; }

        public ValidationRuleBase ValidationRule { get; set; }

        public ValidationRuleField ValidationRuleField { get; set; }

        public ValidationRuleBase ValidationRule2 { get; set; }

        public ValidationRuleField ValidationRuleField2 { get; set; }

        public FieldFormatter Formatter { get; set; }

        /// <summary>
        /// The document's (or batch's) result of this field, linked when the form is built.
        /// </summary>
        public IExtractionResult ExtractionResult { get; set; }
    }

    /// <summary>
    /// The profile a document type uses; StoreItems fetches it.
    /// </summary>
    public class ValidationProfileMapping
    {
        public string DocumentType { get; set; }

        public Guid ProfileId { get; set; }

        public ValidationSettings Profile { get; set; }

        public void StoreItems()
        {
            Profile ??= CEImport.Settings.ProfilesCollection.ValidationSettingsProfiles.FirstOrDefault(p => p.Id == ProfileId);
        }
    }

    public class ValidationSettings : SettingsProfile
    {
        public ValidationProfileTypes ProfileType { get; set; }

        public CloseBatchDialogLogic CloseBatchDialogLogic { get; set; }

        public bool PartialRelease { get; set; }

        public string BatchHeader { get; set; }

        public string DocumentCaption1 { get; set; }

        public string DocumentCaption2 { get; set; }

        public string DocumentCaption3 { get; set; }

        public List<ValidationField> DocumentValFields { get; set; } = new();

        public List<ValidationField> BatchValFields { get; set; } = new();

        public ValidationFormTemplate DocumentTemplate { get; set; } = new();

        public ValidationFormTemplate BatchTemplate { get; set; } = new();

        public List<ValidationProfileMapping> ProfileMappings { get; set; } = new();

        public List<ValidationProfileMapping> StoredProfileMappings { get; set; } = new();

        /// <summary>
        /// Reads a Profiles/Validation entry (the format is at the top of this file).
        /// </summary>
        public static ValidationSettings FromXml(XmlElement xml, Guid projectId)
        {
            string Text(XmlElement e, string name, string missing = null) => e.HasAttribute(name) ? e.GetAttribute(name) : missing;
            bool Flag(XmlElement e, string name, bool missing = false) => e.HasAttribute(name) ? e.GetAttribute(name) == "true" : missing;
            Guid Id(XmlElement e, string name) => e.HasAttribute(name) ? Guid.Parse(e.GetAttribute(name)) : default;
            var settings = new ValidationSettings
            {
                Id = Guid.Parse(xml.GetAttribute("Id")),
                Name = xml.GetAttribute("Name"),
                ProjectId = projectId,
                ProfileType = Enum.Parse<ValidationProfileTypes>(Text(xml, "ProfileType", "Batch")),
                CloseBatchDialogLogic = Enum.Parse<CloseBatchDialogLogic>(Text(xml, "CloseBatchDialogLogic", "ShowDialog")),
                PartialRelease = Flag(xml, "PartialRelease"),
                BatchHeader = Text(xml, "BatchHeader"),
                DocumentCaption1 = Text(xml, "DocumentCaption1"),
                DocumentCaption2 = Text(xml, "DocumentCaption2"),
                DocumentCaption3 = Text(xml, "DocumentCaption3"),
            };
            foreach (XmlElement e in xml.ChildNodes.OfType<XmlElement>())
            {
                bool isBatch = e.Name == "BatchField";
                var template = isBatch ? settings.BatchTemplate : settings.DocumentTemplate;
                string tabName = Text(e, "Tab", "Main");
                var tab = template.Tabs.FirstOrDefault(p => p.Name == tabName);
                if (tab == null && e.Name != "Mapping")
                {
                    tab = new ValidationFormTab { Name = tabName };
                    template.Tabs.Add(tab);
                }
                switch (e.Name)
                {
                    case "Field":
                    case "BatchField":
                        var field = new ValidationField
                        {
                            Name = e.GetAttribute("Name"),
                            DesignFieldType = Enum.Parse<DesignFieldTypes>(Text(e, "Type", "TextBox")),
                            IsVisible = Flag(e, "Visible", true),
                            IsReadOnly = Flag(e, "ReadOnly"),
                            IsRequired = Flag(e, "Required"),
                            IsAlwaysValid = Flag(e, "AlwaysValid"),
                            ValidationRule = ValidationRuleBase.Get(Id(e, "Rule")),
                            ValidationRuleField = new ValidationRuleField { Name = Text(e, "RuleField", e.GetAttribute("Name")), IsSearch = Flag(e, "Search", true), IsReplace = Flag(e, "Replace", true) },
                            Formatter = FieldFormatter.Get(Id(e, "Formatter")),
                        };
                        (isBatch ? settings.BatchValFields : settings.DocumentValFields).Add(field);
                        ValidationFormField item = field.DesignFieldType switch
                        {
                            DesignFieldTypes.CheckBox => new ValidationFormCheckbox(),
                            DesignFieldTypes.ComboBox => new ValidationFormCombobox(),
                            _ => new ValidationFormTextBox(),
                        };
                        item.Name = field.Name;
                        item.LabelText = Text(e, "Label", field.Name);
                        tab.Items.Add(item);
                        break;
                    case "Label":
                        tab.Items.Add(new ValidationFormLabel { Text = e.GetAttribute("Text") });
                        break;
                    case "Button":
                        tab.Items.Add(new ValidationFormButton { Name = e.GetAttribute("Name"), Text = e.GetAttribute("Text"), Icon = Text(e, "Icon", "execute") });
                        break;
                    case "LookupButton":
                        tab.Items.Add(new ValidationFormLookupButton
                        {
                            Name = e.GetAttribute("Name"),
                            Text = e.GetAttribute("Text"),
                            Icon = Text(e, "Icon", "search"),
                            DialogTitle = Text(e, "DialogTitle", e.GetAttribute("Text")),
                            LookupTypeObject = e.HasAttribute("Rule") ? new ValidationFormLookupValidationRule { ValidationRule = (ValidationRuleLookup)ValidationRuleBase.Get(Id(e, "Rule")) } : Lookup(e, Id(e, "Database")),
                        });
                        break;
                    case "Mapping":
                        settings.ProfileMappings.Add(new ValidationProfileMapping { DocumentType = e.GetAttribute("DocumentType"), ProfileId = Id(e, "Profile") });
                        break;
                }
            }
            return settings;
        }

        private static ValidationFormLookupBaseDatabase Lookup(XmlElement e, Guid databaseId)
        {
            var database = BaseDatabase.Get(databaseId);
            ValidationFormLookupBaseDatabase lookup = database is RelationalDatabase ? new ValidationFormLookupRelationalDatabase() : new ValidationFormLookupLocalDatabase();
            lookup.DatabaseId = databaseId;
            lookup.Database = database;
            foreach (XmlElement map in e.SelectNodes("Map"))
            {
                lookup.FieldVisibilities.Add(new ValidationFormLookupFieldVisibility { Name = map.GetAttribute("Column"), DisplayName = map.GetAttribute("Column") });
                lookup.FieldMappings.Add(new ValidationFormLookupFieldMapping { FieldName = map.GetAttribute("Field"), LookupName = map.GetAttribute("Column"), IsInstantSearch = map.GetAttribute("InstantSearch") == "true" });
            }
            return lookup;
        }
    }
}
