/*
 * Drives the field panel of a document review screen. It builds one field view model for each
 * document field that has a matching extraction result, tracks the selected field, and walks the
 * user to the next field that is invalid or modified. It also opens lookup dialogs against file or
 * relational databases. Selection and navigation report to the parent batch view model through its
 * MoveToField and StateHasChanged callbacks. A lookup runs in two steps: an Execute method builds
 * the dialog and keeps the active rule or database in private state, then the matching Closed
 * method writes the chosen row back into the extraction results and clears that state.
 */
using CEActValidation;
using CEActValidation.Settings;
using CEActValidation.Settings.ValidationRules;
using CECommon;
using CECommon.Interfaces;
using CECommon.Structures;
using CEScriptObjects;
using CyteNix.Data.Validation.FieldsViewModels;
using CEActExtraction.Settings.ExtractionTypes.OtherTypes;
using System.IO;

namespace CyteNix.Data.DocReview.FieldsViewModels
{
    /// <summary>
    /// BaseParent is the owner, and several members cast it to DocReviewBatchViewModel, so this
    /// model only works under that parent type.
    /// </summary>
    public class FieldsViewModelD : BaseFieldsViewModel, IDisposable
    {
        /// <summary>
        /// Leaves Document, Settings and BaseParent unset, so they must be assigned before any
        /// member that reads them is called.
        /// </summary>
        public FieldsViewModelD() { }

        /// <summary>
        /// Stores the document, settings, field type and parent, then subscribes to RefreshFields.
        /// The parent's ScriptEventHelper must be a ScriptEventHelperD; otherwise the as-cast
        /// yields null and the subscription throws.
        /// </summary>
        public FieldsViewModelD(WorkflowDocument doc, ValidationSettings settings, DocReviewBatchViewModel parent, FieldTypes fieldType)
        {
            Document = doc;
            Settings = settings;
            FieldType = fieldType;
            BaseParent = parent;

            (parent.ScriptEventHelper as ScriptEventHelperD).RefreshFields += ScriptEventHelper_RefreshFields;
        }

        private DocReviewBatchViewModel Parent { get { return BaseParent as DocReviewBatchViewModel; } }

        /// <summary>
        /// Rule whose lookup dialog is open. ExecuteLookupValidationRule sets it, and
        /// ExecuteLookupValidationRuleClosed reads it and then sets it back to null.
        /// </summary>
        private ValidationRuleLookup? ActiveLookupDialogRule { get; set; }

        /// <summary>
        /// Database lookup that is open. It is assigned only after the dialog has been built
        /// without error, and ExecuteLookupDatabaseClosed reads it and then clears it.
        /// </summary>
        private ValidationFormLookupBaseDatabase? ActiveLookupDialogDatabase { get; set; }

        /// <summary>
        /// Index into each mapped field's Alternatives list. The same index seeds the search and
        /// receives the written-back row, and it is reset to 0 after the dialog closes.
        /// </summary>
        private int ActiveLookupDialogAlternativeIndex { get; set; }

        private void ScriptEventHelper_RefreshFields()
        {
        }

        private FieldBaseViewModel? selectedField;
        /// <summary>
        /// The setter acts only on a real change. It clears IsSelection on the old field and points
        /// the image viewer at the new value, null included. It then flags the new field as
        /// selected, reloads combobox items when the combobox has no Settings, and redraws the
        /// Fields region.
        /// </summary>
        public override FieldBaseViewModel? SelectedField
        {
            get { return selectedField; }
            set
            {
                if (selectedField != value)
                {
                    if (selectedField != null)
                    {
                        selectedField.IsSelection = false;
                    }

                    (BaseParent as DocReviewBatchViewModel).ImageViewerViewModel.Field = value;

                    selectedField = value;

                    if (value != null)
                    {
                        value.IsSelection = true;
                    }

                    if (selectedField is FieldComboboxViewModel fcvm && fcvm.Settings == null)
                    {
                        fcvm.RefreshItems();
                    }

                    BaseParent.StateHasChanged?.Invoke(ViewRegions.Fields);
                }
            }
        }

        /// <summary>
        /// Rebuilds Fields from scratch on every call, following the order of the document type's
        /// fields. A null field collection leaves Fields empty.
        /// </summary>
        internal override void GenerateFieldsCollection(IExtractionResults results)
        {
            var docTypeFields = (BaseParent as DocReviewBatchViewModel).GetDocumentFieldsCollection();

            Fields.Clear();

            if (docTypeFields != null)
            {
                foreach (var field in docTypeFields)
                {
                    // The as-cast must succeed; a field whose ValidationField is of another type
                    // gives null, and the next line throws.
                    var fieldVal = field.ValidationField as ValidationField;
                    // This match is case-sensitive, so a document field with no exactly named
                    // extraction result gets null here, before AddFields runs its own
                    // case-insensitive match.
                    fieldVal.ExtractionResult = results.Results.FirstOrDefault(p => p.ExtractionField.Name.Equals(field.Name));
                    var rule = fieldVal.ValidationRule;

                    // A document field gets a view model only if AddFields finds a result for it,
                    // so Fields can hold fewer entries than docTypeFields.
                    AddFields(results, fieldVal);
                }
            }

        }

        /// <summary>
        /// Matches the extraction result by name, ignoring case, so "InvoiceNo" finds "INVOICENO".
        /// With no match nothing is added. The design type picks the view model, and any type other
        /// than CheckBox or ComboBox becomes a textbox.
        /// </summary>
        protected void AddFields(IExtractionResults results, ValidationField fieldVal)
        {
            var eValue = results.Results.FirstOrDefault(p => p.ExtractionField.Name.Equals(fieldVal.Name, StringComparison.InvariantCultureIgnoreCase));

            if (fieldVal != null && eValue != null)
            {
                fieldVal.ExtractionResult = eValue;
                switch (fieldVal.DesignFieldType)
                {
                    default:
                        Fields.Add(new FieldTextboxViewModel(fieldVal, this));
                        break;

                    case DesignFieldTypes.CheckBox:
                        Fields.Add(new FieldCheckboxViewModel(fieldVal, this));
                        break;

                    case DesignFieldTypes.ComboBox:
                        Fields.Add(new FieldComboboxViewModel(fieldVal, this));
                        break;
                }
            }
        }

        /// <summary>
        /// Takes the first field in list order that is invalid or modified and not forced. A
        /// modified field is revalidated first. If it is still invalid, the document gets the
        /// content error and the field is selected and brought into view. If no field qualifies,
        /// review moves on to the next document. The method returns true on every path.
        /// </summary>
        internal override async Task<bool> MoveToNextField()
        {
            var parent = BaseParent;

            // Get the next field to navigate to
            var nextField = Fields.FirstOrDefault(p => (!p.IsValid || p.IsModified) && !p.IsForced);

            if (nextField != null)
            {
                // If revalidation makes the field valid, this call ends without selecting or
                // navigating.
                if (nextField.IsModified)
                {
                    await nextField.ValidateField(parent.DocProcess, true);
                }

                if (!nextField.IsValid)
                {
                    Document.DocReviewErrDesc = new ErrorNotification(MessageStrings.Document_Val_Content.ToString());

                    // Navigation is skipped only when the field is already selected and its
                    // TabIndex is 0 or less. A table cell navigates to its whole parent table
                    // instead of the cell.
                    if (SelectedField != nextField || SelectedField?.TabIndex > 0)
                    {
                        SelectedField = nextField;

                        if (nextField is FieldTableFieldViewModel ftfvm)
                        {
                            await MoveToField(ftfvm.ParentRow.ParentTable);
                        }
                        else
                        {
                            await MoveToField(SelectedField);
                        }
                    }
                }
            }
            else
            {
                var valid = parent.CurrentDocument.Document.IsExternalProcessValid;
                await parent.MoveToNextDocument();
            }
            return true;
        }

        /// <summary>
        /// Raises the parent's MoveToField callback only when one is attached. StateHasChanged is
        /// called without a null check, so it must be assigned.
        /// </summary>
        private async Task<bool> MoveToField(FieldBaseViewModel field)
        {
            BaseParent.MoveToField?.Invoke(field);

            BaseParent.StateHasChanged(ViewRegions.Fields);

            return true;
        }

        /// <summary>
        /// Brings the current selection into view, resolving a table cell to its table. The Fields
        /// region is redrawn twice, once inside MoveToField and once here.
        /// </summary>
        internal async Task<bool> MoveToSelectedField()
        {
            if (SelectedField != null)
            {
                if (SelectedField is FieldTableFieldViewModel ftfvm)
                {
                    await MoveToField(ftfvm.ParentRow.ParentTable);
                }
                else
                {
                    await MoveToField(SelectedField);
                }

                BaseParent.StateHasChanged(ViewRegions.Fields);
            }

            return true;
        }

        /// <summary>
        /// Selects the first textbox field, passing over any leading checkboxes, comboboxes or
        /// tables. With no textbox, the selection stays as it was.
        /// </summary>
        internal async Task<bool> MoveToFirstField()
        {
            var field = Fields.FirstOrDefault(p => p is FieldTextboxViewModel);
            if (field != null)
            {
                SelectedField = field;
                await MoveToField(SelectedField);
                BaseParent.StateHasChanged(ViewRegions.Fields);
            }
            return true;
        }

        /// <summary>
        /// FieldType picks the batch or the document template. When the template has no tabs, a
        /// single "Main" tab is added, so TabItems.First() below always has an item.
        /// </summary>
        internal void LoadCanvasSavedTemplate()
        {
            var template = FieldType == FieldTypes.Batch ? Settings.BatchTemplate : Settings.DocumentTemplate;
            TabItems.Clear();

            foreach (var item in template.Tabs)
            {
                TabItems.Add(new DesignTabItem(item, null));
            }

            if (!TabItems.Any())
            {
                TabItems.Add(new DesignTabItem(new ValidationFormTab() { Name = "Main" }));
            }

            SelectedTabItem = TabItems.First();
        }

        internal override void ButtonClicked(string name)
        {
        }

        /// <summary>
        /// The pattern match on the lookup type object picks the handler. A validation rule lookup
        /// ignores the button's DialogTitle and uses the rule's own caption. Any other type returns
        /// without opening a dialog.
        /// </summary>
        internal override void ExecuteLookup(ValidationFormLookupButton button)
        {
            switch (button.LookupTypeObject)
            {
                case ValidationFormLookupValidationRule vr:
                    ExecuteLookupValidationRule(vr.ValidationRule);
                    break;

                case ValidationFormLookupLocalDatabase vr:
                    ExecuteLookupDatabase(vr, button.DialogTitle);
                    break;

                case ValidationFormLookupRelationalDatabase vr:
                    ExecuteLookupDatabase(vr, button.DialogTitle);
                    break;

                default:
                    return;
            }
        }

        /// <summary>
        /// Builds an external database lookup dialog for a validation rule and seeds its search
        /// from the document fields mapped to that rule through either rule slot. Any exception
        /// while the dialog is being built shows the lookup error message, and the dialog is not
        /// published.
        /// </summary>
        internal override void ExecuteLookupValidationRule(ValidationRuleLookup rule, int alternativeIndex = 0)
        {
            try
            {
                SCLookupDialogExternalDb externalKeyLookup = new(null, rule.Id.ToString(), null);

                externalKeyLookup.DialogTitle = !string.IsNullOrWhiteSpace(rule.DialogCaption) ? LookupTranslation(rule.DialogCaption) : BaseParent.GetTranslation("Message_Table_Lookup_Title");
                externalKeyLookup.ColumnHeaders = new List<SCGridHeader>();
                externalKeyLookup.InitialValues = new Dictionary<string, string>();
                externalKeyLookup.InstantSearch = true;
                externalKeyLookup.RequireWildCard = rule.IsRequireWildcard;

                // For example, fields with VisibleIndex 2, 0 and 1 become columns in the order 0,
                // 1, 2. The column at 0 is hidden but still bound, so its value still comes back
                // in the result.
                var fields = rule.Fields.OrderBy(p => p.VisibleIndex).ToList();

                foreach (var field in fields)
                {
                    externalKeyLookup.ColumnHeaders.Add(new SCGridHeader(field.Name, LookupTranslation(field.DisplayName)) { IsVisible = field.VisibleIndex > 0 });
                }

                // We must always provide the key back from the lookup, and in some cases if required this
                // will be a hidden column.

                if (!string.IsNullOrEmpty(rule.Database.RecordIdColumn) && !externalKeyLookup.ColumnHeaders.Any(p => p.BindingName.Equals(rule.Database.RecordIdColumn, StringComparison.InvariantCultureIgnoreCase)))
                {
                    externalKeyLookup.ColumnHeaders.Add(new SCGridHeader(rule.Database.RecordIdColumn, rule.Database.RecordIdColumn) { IsVisible = false });
                }

                // Only a local or relational database is accepted. A relational type other than
                // Oracle, Microsoft or OleDb, or any other database kind, throws, and the catch
                // below reports it.
                switch (rule.Database)
                {
                    case CEActExtraction.Settings.ExtractionTypes.LocalDatabase localDb:
                        externalKeyLookup.DatabaseType = LookupDatabaseTypes.File;
                        externalKeyLookup.Delimiter = localDb.Delimiter;

                        // If the path is stored with a drive letter or UNC prefix, use it
                        // directly. Only relative paths need to be joined with the project
                        // directory.
                        if (rule.Database.ConnectionString.Substring(1, 2).Equals(":\\") || rule.Database.ConnectionString.StartsWith("\\\\"))
                        {
                            // Substring(1, 2) reads the two characters after a drive letter, so
                            // "C:\data.csv" matches. A connection string shorter than three
                            // characters throws and ends in the error message.
                            externalKeyLookup.ConnectionString = rule.Database.ConnectionString;
                        }
                        else
                        {
                            // Resolves against the folder of the stored project whose ProjectId
                            // equals Settings.ProjectId. For example, "lookup\vendors.csv" with
                            // the project at "D:\Proj\a.proj" becomes
                            // "D:\Proj\lookup\vendors.csv". First throws if no project matches.
                            externalKeyLookup.ConnectionString = Path.Combine(Path.GetDirectoryName(DocProcess.StoredProjects.First(p => p.ProjectId == Settings.ProjectId).ProjectPath), rule.Database.ConnectionString);
                        }
                        break;
                    case CEActExtraction.Settings.ExtractionTypes.RelationalDatabase relationalDb:
                        externalKeyLookup.TableName = relationalDb.Table;
                        externalKeyLookup.TablePrefix = relationalDb.Prefix;

                        switch (relationalDb.DbType)
                        {
                            case RelationalDbTypes.Oracle:
                                externalKeyLookup.DatabaseType = LookupDatabaseTypes.Oracle;
                                break;

                            case RelationalDbTypes.Microsoft:
                                externalKeyLookup.DatabaseType = LookupDatabaseTypes.Microsoft;
                                break;

                            case RelationalDbTypes.OleDb:
                                externalKeyLookup.DatabaseType = LookupDatabaseTypes.OLEDB;
                                break;

                            default:
                                throw new Exception("Unhandled database type: " + relationalDb.DbType.ToString());
                        }

                        // A relational connection string is passed through unchanged.
                        externalKeyLookup.ConnectionString = rule.Database.ConnectionString;
                        break;

                    default:
                        throw new Exception("Unhandled database type: " + rule.Database.DatabaseType.ToString());
                }

                // Get the list of extraction fields for the document type
                var validationFields = Settings.DocumentValFields;

                // Use the lookup rule to look at any mapped fields

                foreach (var field in validationFields.Where(p => p.ValidationRule != null && p.ValidationRule.Id.Equals(rule.Id) && p.ValidationRuleField.IsSearch))
                {
                    // First throws if no column binds the rule field's name. The field's
                    // Alternatives must also hold an entry at alternativeIndex. Either failure
                    // lands in the catch.
                    externalKeyLookup.ColumnHeaders.First(p => p.BindingName.Equals(field.ValidationRuleField.Name, StringComparison.InvariantCultureIgnoreCase)).SearchValue = field.ExtractionResult.Alternatives[alternativeIndex].Value;

                    // InitialValues is keyed by rule field name. If two document fields map to the
                    // same rule field, even across the two loops, Add throws on the duplicate key.
                    externalKeyLookup.InitialValues.Add(field.ValidationRuleField.Name, field.ExtractionResult.Alternatives[alternativeIndex].Value);
                }

                // Get the list of extraction fields for the document type
                var validationFields2 = Settings.DocumentValFields;

                // Use the lookup rule to look at any mapped fields

                foreach (var field in validationFields2.Where(p => p.ValidationRule2 != null && p.ValidationRule2.Id.Equals(rule.Id) && p.ValidationRuleField2.IsSearch))
                {
                    // Repeats the seeding for fields that reference this rule through their second
                    // rule slot, using the same alternative index.
                    externalKeyLookup.ColumnHeaders.First(p => p.BindingName.Equals(field.ValidationRuleField2.Name, StringComparison.InvariantCultureIgnoreCase)).SearchValue = field.ExtractionResult.Alternatives[alternativeIndex].Value;

                    externalKeyLookup.InitialValues.Add(field.ValidationRuleField2.Name, field.ExtractionResult.Alternatives[alternativeIndex].Value);
                }


                // Publishes the dialog, makes it visible and records its origin. It then keeps the
                // rule and alternative index that ExecuteLookupValidationRuleClosed needs to write
                // results back.
                BaseParent.LookupDialog = externalKeyLookup;
                BaseParent.IsLookupVisible = true;
                BaseParent.LookupDialogOrigin = LookupDialogOrigins.ValidationRule;

                ActiveLookupDialogRule = rule;
                ActiveLookupDialogAlternativeIndex = alternativeIndex;

                BaseParent.StateHasChanged?.Invoke(ViewRegions.LookupDialog);
            }
            catch (Exception)
            {
                BaseParent.SendError("Message_Error_DialogLookup");
            }
        }

        /// <summary>
        /// Runs only for a non-empty result. It copies the chosen row into every document field
        /// mapped to the active rule with IsReplace, through either rule slot, at the saved
        /// alternative index. Each updated alternative is marked rule-valid with an empty error,
        /// and its result is set to confirmed and not modified. The active state is reset
        /// afterwards, even on an empty or cancelled result.
        /// </summary>
        internal override void ExecuteLookupValidationRuleClosed(SCLookupResult result)
        {
            if (result != null && result.Results.Any())
            {
                var parentFieldVals = Settings.DocumentValFields.Where(p => p.ValidationRule != null && p.ValidationRule.Id.Equals((ActiveLookupDialogRule as ValidationRuleBase).Id) && p.ValidationRuleField.IsReplace).ToList();

                foreach (var fieldVal in parentFieldVals)
                {
                    if (!string.IsNullOrEmpty(ActiveLookupDialogRule.Database.RecordIdColumn))
                    {
                        // result.Results is indexed by column name. This works because the record
                        // id column was added to the dialog as a hidden column whenever the rule's
                        // fields lacked it.
                        fieldVal.ExtractionResult.Alternatives[ActiveLookupDialogAlternativeIndex].RecordIndex = result.Results[ActiveLookupDialogRule.Database.RecordIdColumn];
                        fieldVal.ExtractionResult.Alternatives[ActiveLookupDialogAlternativeIndex].RecordDatabaseId = ActiveLookupDialogRule.DatabaseId;
                    }

                    // Indexing by the rule field's name requires the dialog to have returned that
                    // column, which holds because every rule field was added as a column.
                    fieldVal.ExtractionResult.Alternatives[ActiveLookupDialogAlternativeIndex].Value = result.Results[fieldVal.ValidationRuleField.Name];
                    // DisplayValue is set to null, so no earlier display text stays paired with
                    // the new Value.
                    fieldVal.ExtractionResult.Alternatives[ActiveLookupDialogAlternativeIndex].DisplayValue = null;
                    fieldVal.ExtractionResult.IsValidationModified = false;
                    fieldVal.ExtractionResult.IsValidationConfirmed = true;
                    fieldVal.ExtractionResult.Alternatives[ActiveLookupDialogAlternativeIndex].IsValidationRuleValid = true;
                    fieldVal.ExtractionResult.Alternatives[ActiveLookupDialogAlternativeIndex].ErrDescription = "";
                }

                var parentFieldVals2 = Settings.DocumentValFields.Where(p => p.ValidationRule2 != null && p.ValidationRule2.Id.Equals((ActiveLookupDialogRule as ValidationRuleBase).Id) && p.ValidationRuleField2.IsReplace).ToList();

                foreach (var fieldVal in parentFieldVals2)
                {
                    if (!string.IsNullOrEmpty(ActiveLookupDialogRule.Database.RecordIdColumn))
                    {
                        fieldVal.ExtractionResult.Alternatives[ActiveLookupDialogAlternativeIndex].RecordIndex = result.Results[ActiveLookupDialogRule.Database.RecordIdColumn];
                        fieldVal.ExtractionResult.Alternatives[ActiveLookupDialogAlternativeIndex].RecordDatabaseId = ActiveLookupDialogRule.DatabaseId;
                    }

                    fieldVal.ExtractionResult.Alternatives[ActiveLookupDialogAlternativeIndex].Value = result.Results[fieldVal.ValidationRuleField2.Name];
                    fieldVal.ExtractionResult.Alternatives[ActiveLookupDialogAlternativeIndex].DisplayValue = null;
                    fieldVal.ExtractionResult.IsValidationModified = false;
                    fieldVal.ExtractionResult.IsValidationConfirmed = true;
                    fieldVal.ExtractionResult.Alternatives[ActiveLookupDialogAlternativeIndex].IsValidationRuleValid = true;
                    fieldVal.ExtractionResult.Alternatives[ActiveLookupDialogAlternativeIndex].ErrDescription = "";
                }

                // The script helper is told the rule's name before navigation moves on, so script
                // handlers see the written-back values.
                BaseParent.ScriptEventHelper.ProcessLookupDialogClosed(Document, (ActiveLookupDialogRule as ValidationRuleBase).Name, Settings.Name, result);

                MoveToNextField();
            }

            // Cleared on every close, so a later close cannot act on a stale rule or index.
            ActiveLookupDialogRule = null;
            ActiveLookupDialogAlternativeIndex = 0;
        }

        /// <summary>
        /// Builds a lookup dialog for a database button. Visible columns come from
        /// FieldVisibilities, and each mapped lookup column not already present is added as a
        /// hidden column so its value comes back in the result. Mapped fields flagged
        /// IsInstantSearch seed the search from the batch or document field with the same name.
        /// Errors show the lookup error message.
        /// </summary>
        internal override void ExecuteLookupDatabase(ValidationFormLookupBaseDatabase db, string dialogTitle)
        {
            try
            {
                SCLookupDialogExternalDb externalKeyLookup = new(null, db.DatabaseId.ToString(), null);

                externalKeyLookup.DialogTitle = LookupTranslation(dialogTitle);
                externalKeyLookup.ColumnHeaders = new List<SCGridHeader>();
                externalKeyLookup.InitialValues = new Dictionary<string, string>();
                externalKeyLookup.InstantSearch = true;

                foreach (var field in db.FieldVisibilities)
                {
                    externalKeyLookup.ColumnHeaders.Add(new SCGridHeader(field.Name, LookupTranslation(field.DisplayName)) { IsVisible = true });
                }

                foreach (var field in db.FieldMappings)
                {
                    // This check is case-sensitive. A mapping named "NAME" next to a visible
                    // column "Name" therefore adds a second, hidden column.
                    if (!externalKeyLookup.ColumnHeaders.Any(p => p.BindingName.Equals(field.LookupName)))
                    {
                        externalKeyLookup.ColumnHeaders.Add(new SCGridHeader(field.LookupName) { IsVisible = false });
                    }
                }

                switch (db.Database)
                {
                    case CEActExtraction.Settings.ExtractionTypes.LocalDatabase localDb:
                        externalKeyLookup.DatabaseType = LookupDatabaseTypes.File;
                        externalKeyLookup.Delimiter = localDb.Delimiter;

                        // If the connection string is already an absolute path
                        // (starts with a drive letter like "C:\..." or a UNC prefix), use it directly.
                        // Only relative paths need to be joined with the project directory.
                        if (db.Database.ConnectionString.Substring(1, 2).Equals(":\\") || db.Database.ConnectionString.StartsWith("\\\\"))
                        {
                            externalKeyLookup.ConnectionString = db.Database.ConnectionString;
                        }
                        else
                        {
                            externalKeyLookup.ConnectionString = Path.Combine(Path.GetDirectoryName(DocProcess.StoredProjects.First(p => p.ProjectId == Settings.ProjectId).ProjectPath), db.Database.ConnectionString);
                        }
                        break;
                    case CEActExtraction.Settings.ExtractionTypes.RelationalDatabase relationalDb:
                        externalKeyLookup.TableName = relationalDb.Table;
                        externalKeyLookup.TablePrefix = relationalDb.Prefix;
                        externalKeyLookup.ConnectionString = db.Database.ConnectionString;

                        switch (relationalDb.DbType)
                        {
                            case RelationalDbTypes.Oracle:
                                externalKeyLookup.DatabaseType = LookupDatabaseTypes.Oracle;
                                break;

                            case RelationalDbTypes.Microsoft:
                                externalKeyLookup.DatabaseType = LookupDatabaseTypes.Microsoft;
                                break;

                            case RelationalDbTypes.OleDb:
                                externalKeyLookup.DatabaseType = LookupDatabaseTypes.OLEDB;
                                break;

                            default:
                                throw new Exception("Unhandled database type: " + relationalDb.DbType.ToString());
                        }

                        break;

                    default:
                        throw new Exception("Unhandled database type: " + db.Database.DatabaseType.ToString());
                }

                // Get the list of extraction results for the batch or document (appropriate to the dialog)
                var extFields = FieldType == FieldTypes.Document ? Settings.DocumentValFields : Settings.BatchValFields;

                // Load any mapped field values
                foreach (var field in db.FieldMappings.Where(p => p.IsInstantSearch))
                {
                    // First throws if no field has the mapped name. A field without an extraction
                    // result throws the named message instead. Both failures reach the catch.
                    var ef = extFields.First(p => p.Name.Equals(field.FieldName, StringComparison.InvariantCultureIgnoreCase));

                    if (ef.ExtractionResult == null)
                    {
                        throw new Exception($"Mapped field '{ef.Name}' does not exist for this document");
                    }

                    // Seeds from the result's Value, not from an indexed alternative as the rule
                    // lookup does.
                    externalKeyLookup.InitialValues.Add(field.LookupName, ef.ExtractionResult.Value);
                    externalKeyLookup.ColumnHeaders.First(p => p.BindingName.Equals(field.LookupName, StringComparison.InvariantCultureIgnoreCase)).SearchValue = ef.ExtractionResult.Value;
                }

                ActiveLookupDialogDatabase = db;

                BaseParent.LookupDialog = externalKeyLookup;
                BaseParent.IsLookupVisible = true;
                BaseParent.LookupDialogOrigin = LookupDialogOrigins.Database;
            }
            catch (Exception)
            {
                BaseParent.SendError("Message_Error_DialogLookup");
            }
        }

        /// <summary>
        /// Declared async void, so the caller continues before navigation finishes. Unlike the
        /// seeding step, every mapping is written back here, not only the instant-search ones. Each
        /// mapped field's result gets the row value, the first alternative's DisplayValue is
        /// cleared, and the result is flagged modified and confirmed. After the script helper is
        /// told, navigation continues and whichever field is then selected is revalidated.
        /// </summary>
        internal override async void ExecuteLookupDatabaseClosed(SCLookupResult result)
        {
            if (result != null && result.Results.Any())
            {
                var extFields = FieldType == FieldTypes.Document ? Settings.DocumentValFields : Settings.BatchValFields;
                //Update the mapped fields.
                foreach (var field in ActiveLookupDialogDatabase.FieldMappings)
                {
                    // First throws if a mapping names a field missing from the batch or document
                    // list, since no catch surrounds this path.
                    var ef = extFields.First(p => p.Name.Equals(field.FieldName, StringComparison.InvariantCultureIgnoreCase));

                    ef.ExtractionResult.Value = result.Results[field.LookupName];
                    ef.ExtractionResult.Alternatives.First().DisplayValue = null;
                    ef.ExtractionResult.IsValidationModified = true;
                    ef.ExtractionResult.IsValidationConfirmed = true;
                }

                BaseParent.ScriptEventHelper.ProcessLookupDialogClosed(Document, ActiveLookupDialogDatabase.Database.Name, Settings.Name, result);

                await MoveToNextField();
                SelectedField?.ValidateField(BaseParent.DocProcess, true);
            }

            // Cleared even when the result is null or empty, so no stale database stays active.
            ActiveLookupDialogDatabase = null;
        }

        /// <summary>
        /// Script lookups keep no active state here; the dialog's own Name identifies the lookup to
        /// the script helper. The result is passed on even when it is null or empty, and navigation
        /// and revalidation follow as after a database lookup.
        /// </summary>
        internal override void ExecuteLookupScriptClosed(SCLookupResult result)
        {
            BaseParent.ScriptEventHelper.ProcessLookupDialogClosed(Document, BaseParent.LookupDialog.Name, Settings.Name, result);
            MoveToNextField();
            SelectedField?.ValidateField(BaseParent.DocProcess, true);
        }

        /// <summary>
        /// Text starting with "{" is treated as a translation key: "{Title}" looks up "Title" in
        /// the "English" translation values. Replace strips every brace, not only the outer pair. A
        /// missing table or key returns the raw text with its braces, as does any text not starting
        /// with "{". res must not be null.
        /// </summary>
        private string LookupTranslation(string res)
        {
            if (res.StartsWith("{"))
            {
                if (DocProcess?.Translations != null)
                {
                    try
                    {
                        return DocProcess?.Translations["English"].Values[res.Replace("{", "").Replace("}", "")]!;
                    }
                    catch (Exception)
                    {
                        return res;
                    }
                }
            }

            return res;
        }

        #region Dispose

        private bool isDisposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Does its work once, guarded by isDisposed. On explicit disposal it disposes each field
        /// view model, then clears the list and drops the base fields reference, so Fields-based
        /// members must not be used afterwards. It also releases the document, settings and parent
        /// references.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed) return;

            if (disposing)
            {
                Document = null;
                Settings = null;

                Fields?.ForEach(p => { p.Dispose(); });
                Fields?.Clear();

                fields = null;

                BaseParent = null;
            }

            isDisposed = true;
        }
        #endregion
    }


}
