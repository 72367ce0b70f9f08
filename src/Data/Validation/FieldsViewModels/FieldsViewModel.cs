/*
 * Builds and drives one validation form of batch-level or document-level fields, chosen by
 * FieldType. GenerateFieldsCollection walks a cloned form template and extraction results to fill
 * Fields and Tabs. SelectedField and MoveToNextField then steer the user to the first field that
 * is invalid or modified and not forced, and move on to the next document once none is left.
 * Lookup buttons open a dialog described on BaseParent, and a matching Closed method writes the
 * chosen row back into extraction results. The ActiveLookupDialog properties carry state from the
 * opening call to its Closed call, so each Closed method expects its opening method to have run
 * first.
 */
using CEActExtraction.Settings.ExtractionTypes.OtherTypes;
using CEActRouting.Settings;
using CEActValidation;
using CEActValidation.Settings;
using CEActValidation.Settings.ValidationRules;
using CECommon;
using CECommon.Structures;
using MatBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System.Threading;
using System.Threading.Tasks;
using Telerik.SvgIcons;
using static MatBlazor.MatTheme;
using Timer = System.Timers.Timer;

namespace CyteNix.Data.Validation.FieldsViewModels
{
    /// <summary>
    /// FieldType decides whether the batch or the document lists and templates of Settings are used
    /// throughout, except in the validation-rule lookup, which always reads DocumentValFields.
    /// </summary>
    public class FieldsViewModel : BaseFieldsViewModel, IDisposable
    {
        private FieldBaseViewModel selectedField;

        #region Constructors
        /// <summary>
        /// Sets none of Document, Settings, FieldType or BaseParent.
        /// </summary>
        public FieldsViewModel() { }

        /// <summary>
        /// The parent's ScriptEventHelper is cast with "as" and a null-forgiving operator, so a
        /// helper of another type gives null and the subscription throws NullReferenceException.
        /// </summary>
        public FieldsViewModel(WorkflowDocument doc, ValidationSettings settings, ValidationBatchViewModel parent, FieldTypes fieldType)
        {
            Document = doc;
            Settings = settings;
            FieldType = fieldType;
            BaseParent = parent;
            ((parent.ScriptEventHelper as ScriptEventHelperV)!).RefreshFields += ScriptEventHelper_RefreshFields;
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Assigning the current value does nothing, so no redraw is raised. Null is accepted: it
        /// clears the old field's IsSelection flag and hands null to the image viewer.
        /// </summary>
        public override FieldBaseViewModel SelectedField
        {
            get => selectedField;
            set
            {
                if (selectedField != value)
                {
                    if (selectedField != null)
                    {
                        selectedField.IsSelection = false;
                    }

                    (BaseParent as ValidationBatchViewModel)!.ImageViewerViewModel.Field = value;
                    // The image viewer receives the new field before the backing field changes,
                    // and the old field's flag is already cleared, so at most one field has
                    // IsSelection true.
                    selectedField = value;

                    if (value != null)
                    {
                        value.IsSelection = true;
                    }

                    // A combobox with no Settings rebuilds its items each time it becomes
                    // selected.
                    if (selectedField is FieldComboboxViewModel combo && combo.Settings == null)
                    {
                        combo.RefreshItems();
                    }

                    // Two separate redraws are raised, first for the field list and then for
                    // zooming the image to the selected field.
                    BaseParent.StateHasChanged?.Invoke(ViewRegions.Fields);
                    BaseParent.StateHasChanged?.Invoke(ViewRegions.ZoomToSelectedField);
                }
            }
        }

        #endregion Public Properties

        #region Private Properties

        /// <summary>
        /// Set by ExecuteLookupValidationRule and read by ExecuteLookupValidationRuleClosed, which
        /// resets it to null whether or not a row was chosen.
        /// </summary>
        private ValidationRuleLookup? ActiveLookupDialogRule { get; set; }

        /// <summary>
        /// Set by ExecuteLookupDatabase and read by ExecuteLookupDatabaseClosed, which sets it back
        /// to null afterwards.
        /// </summary>
        private ValidationFormLookupBaseDatabase ActiveLookupDialogDatabase { get; set; }

        /// <summary>
        /// Chooses which entry of each field's Alternatives the rule lookup reads search values
        /// from and writes results to. It is reset to 0 after the dialog closes.
        /// </summary>
        private int ActiveLookupDialogAlternativeIndex { get; set; }

        #endregion Private Properties

        #region Methods

        private void ScriptEventHelper_RefreshFields()
        {
            
        }

        /// <summary>
        /// Rebuilds Fields from scratch. Every field named by the template is matched to its
        /// ValidationField by name, ignoring case, and passed to AddFields with the position of its
        /// tab. A form field whose name has no entry in the list makes First throw
        /// InvalidOperationException. With null results, no fields are added and no results are
        /// linked, but the tables are still generated and Tabs is still replaced.
        /// </summary>
        internal override void GenerateFieldsCollection(CECommon.Interfaces.IExtractionResults results)
        {
            StringBuilder.Clear();
            Fields.Clear();
            List<ValidationField> vals = FieldType == FieldTypes.Batch ? Settings.BatchValFields : Settings.DocumentValFields;
            // The template is cloned because a tab is appended below and that tab must
            // not build up in the shared Settings.
            ValidationFormTemplate temp = ObjectCopier.Clone(FieldType == FieldTypes.Batch ? Settings.BatchTemplate : Settings.DocumentTemplate)!;

            // The appended tab gets the last index. With a two-tab template, for example, Tabs
            // ends with three entries and index 2 is selected first.
            temp.Tabs.Add(new ValidationFormTab());

            if (results != null)
            {
                // The tab position is counted for every tab, including tabs that add no fields, so
                // it matches the tab's index in Tabs.
                int index = 0;
                foreach (var tab in temp.Tabs)
                {
                    foreach (ValidationFormBaseItem fieldItem in tab.Items)
                    {
                        if (fieldItem is ValidationFormField fld)
                        {
                            AddFields(results, vals.First(p => p.Name.Equals(fld.Name, StringComparison.InvariantCultureIgnoreCase)), temp, index);
                        }
                        else if (fieldItem is ValidationFormTable tbl)
                        {
                            // Tables directly on a tab, and tables inside a combiner, add no
                            // fields here. Only tables inside an expander are expanded, one call
                            // per table field.
                            continue;
                        }
                        else if (fieldItem is ValidationFormCombiner comb)
                        {
                            foreach (var item in comb.Items)
                            {
                                if (item is ValidationFormTable)
                                {
                                    continue;
                                }
                                else if (item is ValidationFormField itemField)
                                {
                                    AddFields(results, vals.First(p => p.Name.Equals(itemField.Name, StringComparison.InvariantCultureIgnoreCase)), temp, index);
                                }
                            }
                        }
                        else if (fieldItem is ValidationFormExpander exp)
                        {
                            foreach (var item in exp.Items)
                            {
                                if (item is ValidationFormTable itemTable)
                                {
                                    // Each column field of the table is looked up and added on its
                                    // own, with the same tab index as the expander.
                                    foreach (var tbl2 in itemTable.Fields)
                                    {
                                        AddFields(results, vals.First(p => p.Name.Equals(tbl2.Name, StringComparison.InvariantCultureIgnoreCase)), temp, index);
                                    }
                                }
                                else if (item is ValidationFormField itemField)
                                {
                                    AddFields(results, vals.First(p => p.Name.Equals(itemField.Name, StringComparison.InvariantCultureIgnoreCase)), temp, index);
                                }
                                else if (item is ValidationFormCombiner combiner)
                                {
                                    foreach (var item2 in combiner.Items)
                                    {
                                        if (item2 is ValidationFormField fld2)
                                        {
                                            AddFields(results, vals.First(p => p.Name.Equals(fld2.Name, StringComparison.InvariantCultureIgnoreCase)), temp, index);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    index++;
                }
            }

            // Links each ValidationField to the extraction result whose field name matches,
            // ignoring case. A ValidationField with no matching result keeps whatever
            // ExtractionResult it already had.
            foreach (var fieldVal in vals)
            {
                var fieldRes = results?.Results.FirstOrDefault(p => p.ExtractionField.Name.Equals(fieldVal.Name, StringComparison.InvariantCultureIgnoreCase));

                if (fieldVal != null && fieldRes != null)
                {
                    fieldVal.ExtractionResult = fieldRes!;
                }
            }

            // Runs after the linking loop, and each table view model in Fields builds its rows
            // through GenerateTable.
            Fields.Where(p => p is FieldTableViewModel).Select(p => p as FieldTableViewModel).ToList().ForEach(p =>
            {
                p!.GenerateTable();
            });



            // Tabs gets a new list holding the cloned template tabs plus the appended one.
            Tabs = [.. temp.Tabs];

            SelectedTabIndex = Tabs.Count - 1;


            // UpdateDelayed is called without await. This method returns at once, and the switch
            // back to tab 0 comes about 500 ms later.
            UpdateDelayed();

        }

        /// <summary>
        /// After half a second, returns the view to the first tab and redraws the field list. The
        /// null-conditional on BaseParent skips the redraw once Dispose has cleared it.
        /// </summary>
        private async Task UpdateDelayed()
        {
            await Task.Delay(500);

            SelectedTabIndex = 0;

            BaseParent?.StateHasChanged(ViewRegions.Fields);
        }

        /// <summary>
        /// Returns true on every path that completes. A field counts as pending when it is invalid
        /// or modified and is not forced. Only the first pending field in Fields order is used.
        /// </summary>
        internal override async Task<bool> MoveToNextField()
        {
            BaseBatchViewModel parent = BaseParent!;
            FieldBaseViewModel fld = Fields.FirstOrDefault(p => (!p.IsValid || p.IsModified) && !p.IsForced)!;

            // A pending table is replaced by its first invalid cell. A table that has no rows and
            // does not allow being empty is first given the empty-table error and regenerated, so
            // that a cell can be found.
            if (fld is FieldTableViewModel fldt)
            {
                if (fldt.Settings.AllowEmptyTable || fldt.Rows.Any())
                {
                    fld = ((fld as FieldTableViewModel)?.FirstInvalidField)!;
                }
                else
                {
                    foreach (var iitem in fldt.ValidationFields)
                    {
                        // Each column of the table gets one extra alternative carrying the
                        // translated "table cannot be empty" message, and IsValidationConfirmed is
                        // false on it. A table with three columns, for example, gains three such
                        // alternatives.
                        iitem.ExtractionResult.Alternatives.Add(new CECommon.Structures.Alternative() { IsValidationConfirmed = false, ErrDescription = BaseParent.GetTranslation("Message_TableCannotBeEmpty") });
                    }
                    fldt.GenerateTable();
                    fld = ((fld as FieldTableViewModel)?.FirstInvalidField)!;
                }
            }

            // When the pending field is already selected and its TabIndex is 0 or less, the field
            // is validated again in place. Any other case selects a new field, or leaves the
            // document when nothing is pending. A null SelectedField makes the TabIndex comparison
            // false.
            if (SelectedField != fld || SelectedField?.TabIndex > 0 || fld == null)
            {
                if (fld != null)
                {
                    SelectedField = fld;

                    if (fld is FieldTableFieldViewModel fltvm)
                    {
                        // For a table cell, its row also becomes the table's selected row.
                        fltvm.ParentRow.ParentTable.SelectedRow = fltvm.ParentRow;
                    }

                    MoveToField(SelectedField);
                }
                else
                {
                    // Nothing is pending, so the modified flag is cleared on every extraction
                    // result of the document before the parent moves to the next document.
                    Document.ExtractionResults.Results.Where(p => p.IsValidationModified).ToList().ForEach(p =>
                    {
                        p.IsValidationModified = false;
                    });

                    await parent.MoveToNextDocument();
                }
            }
            else
            {
                // The same field stays selected and is validated again instead.
                await fld.ValidateField(DocProcess!, true);
            }

            return true;
        }

        private void MoveToField(FieldBaseViewModel field)
        {
            BaseParent!.MoveToField?.Invoke(field);
        }

        /// <summary>
        /// For a table cell, the view scrolls to the whole table rather than to the cell.
        /// </summary>
        internal void MoveToSelectedField()
        {
            if (SelectedField != null)
            {
                if (SelectedField is FieldTableFieldViewModel fv)
                {
                    MoveToField(fv.ParentRow.ParentTable!);
                }
                else
                {
                    MoveToField(SelectedField);
                }
            }
        }

        /// <summary>
        /// Picks the first textbox field, not the first field of any kind. If there is none,
        /// neither the selection nor the view changes.
        /// </summary>
        internal void MoveToFirstField()
        {
            var fld = Fields.FirstOrDefault(p => p is FieldTextboxViewModel);

            if (fld != null)
            {
                SelectedField = fld;

                MoveToField(SelectedField);

                BaseParent.StateHasChanged(ViewRegions.Fields);
            }
        }

        /// <summary>
        /// Fills the designer's tab list from the template in Settings itself, not from the clone
        /// GenerateFieldsCollection uses. A template without tabs yields a single tab named "Main",
        /// so SelectedTabItem always has a first item.
        /// </summary>
        internal void LoadCanvasSavedTemplate()
        {
            ValidationFormTemplate template = FieldType == FieldTypes.Batch ? Settings.BatchTemplate : Settings.DocumentTemplate;

            TabItems.Clear();

            foreach (ValidationFormTab tab in template.Tabs)
            {
                TabItems.Add(new DesignTabItem(tab));
            }

            if (!TabItems.Any())
            {
                TabItems.Add(new DesignTabItem(new ValidationFormTab { Name = "Main" }));
            }

            SelectedTabItem = TabItems.First();
        }

        /// <summary>
        /// The script handles the button first. After that, every field is refreshed, and the
        /// lookup dialog is redrawn when it is visible after the script has run.
        /// </summary>
        internal override void ButtonClicked(string name)
        {
            (BaseParent.ScriptEventHelper as ScriptEventHelperV)!.ProcessButtonClicked(Document!, name, Settings.Name, BaseParent as ValidationBatchViewModel);

            RefreshAllFields();

            if (BaseParent.IsLookupVisible == true)
            {
                BaseParent.StateHasChanged?.Invoke(ViewRegions.LookupDialog);
            }
        }

        /// <summary>
        /// Local and relational database lookups share ExecuteLookupDatabase, and a validation-rule
        /// lookup always starts at alternative 0. A LookupTypeObject of any other type does
        /// nothing.
        /// </summary>
        internal override void ExecuteLookup(ValidationFormLookupButton button)
        {
            if (button.LookupTypeObject is ValidationFormLookupValidationRule vr)
            {
                ExecuteLookupValidationRule(vr.ValidationRule, 0);
            }
            else if (button.LookupTypeObject is ValidationFormLookupLocalDatabase ld)
            {
                ExecuteLookupDatabase(ld, button.DialogTitle);
            }
            else if (button.LookupTypeObject is ValidationFormLookupRelationalDatabase rd)
            {
                ExecuteLookupDatabase(rd, button.DialogTitle);
            }
        }

        /// <summary>
        /// Builds the dialog descriptor for a rule lookup. It sets the columns, the database type
        /// and path, and the search values, then publishes it on BaseParent and stores the rule and
        /// alternative index for the Closed call. Any exception along the way is reduced to the
        /// generic lookup error message, and the dialog does not open.
        /// </summary>
        internal override void ExecuteLookupValidationRule(ValidationRuleLookup rule, int alternativeIndex = 0)
        {
            try
            {
                CEScriptObjects.SCLookupDialogExternalDb so = new(null, rule.Id.ToString(), null)
                {
                    DialogTitle = !string.IsNullOrWhiteSpace(rule.DialogCaption) ? LookupTranslation(rule.DialogCaption) : BaseParent.GetTranslation("Message_Table_Lookup_Title"),
                    ColumnHeaders = [],
                    InitialValues = [],
                    InstantSearch = true,
                    RequireWildCard = rule.IsRequireWildcard
                };

                // Columns keep the order of VisibleIndex, and a VisibleIndex of 0 or less makes a
                // hidden column. For example, indexes 2, 0 and 1 give a hidden first column
                // followed by two visible ones.
                var visibleFields = rule.Fields.OrderBy(p => p.VisibleIndex).ToList();

                foreach (var item in visibleFields)
                {
                    so.ColumnHeaders.Add(new CEScriptObjects.SCGridHeader(item.Name, LookupTranslation(item.DisplayName))
                    {
                        IsVisible = item.VisibleIndex > 0
                    });
                }

                // The record id column is added as a hidden column only when no column with that
                // name exists already, ignoring case. This keeps its value in each returned row.
                if (!string.IsNullOrEmpty(rule.Database.RecordIdColumn) && so.ColumnHeaders.Any(p => p.BindingName.Equals(rule.Database.RecordIdColumn, StringComparison.InvariantCultureIgnoreCase)) == false)
                {
                    so.ColumnHeaders.Add(new CEScriptObjects.SCGridHeader(rule.Database.RecordIdColumn, rule.Database.RecordIdColumn)
                    {
                        IsVisible = false
                    });
                }



                switch (rule.Database)
                {
                    case CEActExtraction.Settings.ExtractionTypes.LocalDatabase ld:
                        {
                            so.DatabaseType = CEScriptObjects.LookupDatabaseTypes.Local;
                            so.Delimiter = ld.Delimiter;

                            // A path counts as absolute when its second and third characters are
                            // ":\" (such as "C:\data\list.csv") or when it starts with "\\".
                            // Otherwise it is joined to the project file's folder: "list.csv"
                            // under project "D:\P\a.proj" becomes "D:\P\list.csv". A string
                            // shorter than three characters makes Substring throw, which ends in
                            // the error message.
                            if (rule.Database.ConnectionString.Substring(1, 2).Equals(":\\") || rule.Database.ConnectionString.StartsWith("\\\\"))
                            {
                                so.ConnectionString = rule.Database.ConnectionString;
                            }
                            else
                            {
                                so.ConnectionString = Path.Combine(Path.GetDirectoryName(DocProcess!.StoredProjects.First(p => p.ProjectId == Settings.ProjectId).ProjectPath)!, rule.Database.ConnectionString);
                            }
                        }
                        break;
                    case CEActExtraction.Settings.ExtractionTypes.RelationalDatabase rd:
                        {
                            so.TableName = rd.Table;
                            so.TablePrefix = rd.Prefix;



                            switch (rd.DbType)
                            {
                                case RelationalDbTypes.MySql:
                                    so.DatabaseType = CEScriptObjects.LookupDatabaseTypes.MySql;
                                    break;
                                case RelationalDbTypes.MSSql:
                                    so.DatabaseType = CEScriptObjects.LookupDatabaseTypes.MsSql;
                                    break;
                                case RelationalDbTypes.Sqlite:
                                    so.DatabaseType = CEScriptObjects.LookupDatabaseTypes.Sqlite;
                                    break;
                                default:
                                    // Any other relational type throws, and the catch below turns
                                    // this into the lookup error message.
                                    throw new Exception($"Unhandled database type: {rd.DbType}");
                            }

                            so.ConnectionString = rule.Database.ConnectionString;
                        }
                        break;
                    default:
                        throw new Exception($"Unhandled database type: {rule.Database.DatabaseType}");
                }

                // Search values come from document-level fields only, whatever FieldType is.
                var docValFields = Settings.DocumentValFields;

                // A field can point at the rule through its first or its second rule slot, so both
                // slots are checked. Each matching search field fills the column's search value
                // and the initial values with its alternative at alternativeIndex. A missing
                // column or a too-short Alternatives list throws into the catch.
                foreach (var fieldVal in docValFields.Where(p => p.ValidationRule != null && p.ValidationRule.Id.Equals(rule.Id) && p.ValidationRuleField.IsSearch == true))
                {
                    so.ColumnHeaders.First(p => p.BindingName.Equals(fieldVal.ValidationRuleField.Name, StringComparison.InvariantCultureIgnoreCase)).SearchValue = fieldVal.ExtractionResult.Alternatives[alternativeIndex].Value;
                    so.InitialValues.Add(fieldVal.ValidationRuleField.Name, fieldVal.ExtractionResult.Alternatives[alternativeIndex].Value);
                }

                foreach (var fieldVal in docValFields.Where(p => p.ValidationRule2 != null && p.ValidationRule2.Id.Equals(rule.Id) && p.ValidationRuleField2.IsSearch == true))
                {
                    so.ColumnHeaders.First(p => p.BindingName.Equals(fieldVal.ValidationRuleField2.Name, StringComparison.InvariantCultureIgnoreCase)).SearchValue = fieldVal.ExtractionResult.Alternatives[alternativeIndex].Value;
                    so.InitialValues.Add(fieldVal.ValidationRuleField2.Name, fieldVal.ExtractionResult.Alternatives[alternativeIndex].Value);
                }

                // The origin records that a validation rule opened the dialog, and the stored rule
                // and index are what the Closed call writes back with.
                BaseParent.LookupDialog = so;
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
        /// A null result or one without rows counts as cancelled: nothing is written, but the
        /// stored rule and index are still reset. For each document field whose rule field is
        /// marked for replacement, through either rule slot, the chosen row's value goes into the
        /// stored alternative. The field is then marked confirmed and not modified, and its error
        /// is cleared.
        /// </summary>
        internal override void ExecuteLookupValidationRuleClosed(CEScriptObjects.SCLookupResult result)
        {
            if (result != null && result.Results.Any())
            {
                foreach (var fieldVal in Settings.DocumentValFields.Where(p => p.ValidationRule != null && p.ValidationRule.Id.Equals(ActiveLookupDialogRule!.Id) && p.ValidationRuleField.IsReplace))
                {
                    // The record id and database id are stored only when the rule's database names
                    // a record id column.
                    if (!string.IsNullOrEmpty(ActiveLookupDialogRule!.Database.RecordIdColumn))
                    {
                        fieldVal.ExtractionResult.Alternatives[ActiveLookupDialogAlternativeIndex].RecordIndex = result.Results[ActiveLookupDialogRule!.Database.RecordIdColumn];
                        fieldVal.ExtractionResult.Alternatives[ActiveLookupDialogAlternativeIndex].RecordDatabaseId = ActiveLookupDialogRule!.DatabaseId;
                    }

                    fieldVal.ExtractionResult.Alternatives[ActiveLookupDialogAlternativeIndex].Value = result.Results[fieldVal.ValidationRuleField.Name];
                    // DisplayValue is cleared so that the new Value is what gets shown.
                    fieldVal.ExtractionResult.Alternatives[ActiveLookupDialogAlternativeIndex].DisplayValue = null;

                    fieldVal.ExtractionResult.IsValidationModified = false;
                    fieldVal.ExtractionResult.IsValidationConfirmed = true;
                    fieldVal.ExtractionResult.Alternatives[ActiveLookupDialogAlternativeIndex].IsValidationRuleValid = true;
                    fieldVal.ExtractionResult.Alternatives[ActiveLookupDialogAlternativeIndex].ErrDescription = "";
                }

                foreach (var fieldVal in Settings.DocumentValFields.Where(p => p.ValidationRule2 != null && p.ValidationRule2.Id.Equals(ActiveLookupDialogRule!.Id) && p.ValidationRuleField2.IsReplace))
                {
                    if (!string.IsNullOrEmpty(ActiveLookupDialogRule!.Database.RecordIdColumn))
                    {
                        fieldVal.ExtractionResult.Alternatives[ActiveLookupDialogAlternativeIndex].RecordIndex = result.Results[ActiveLookupDialogRule!.Database.RecordIdColumn];
                        fieldVal.ExtractionResult.Alternatives[ActiveLookupDialogAlternativeIndex].RecordDatabaseId = ActiveLookupDialogRule!.DatabaseId;
                    }
                    fieldVal.ExtractionResult.Alternatives[ActiveLookupDialogAlternativeIndex].Value = result.Results[fieldVal.ValidationRuleField2.Name];
                    fieldVal.ExtractionResult.Alternatives[ActiveLookupDialogAlternativeIndex].DisplayValue = null;

                    fieldVal.ExtractionResult.IsValidationModified = false;
                    fieldVal.ExtractionResult.IsValidationConfirmed = true;
                    fieldVal.ExtractionResult.Alternatives[ActiveLookupDialogAlternativeIndex].IsValidationRuleValid = true;
                    fieldVal.ExtractionResult.Alternatives[ActiveLookupDialogAlternativeIndex].ErrDescription = "";
                }

                // The script is told about the closed dialog after the values are written, so it
                // sees the replaced values.
                BaseParent.ScriptEventHelper.ProcessLookupDialogClosed(Document, ActiveLookupDialogRule.Name, Settings.Name, result);


                MoveToNextField();
            }

            ActiveLookupDialogRule = null;
            ActiveLookupDialogAlternativeIndex = 0;
        }

        /// <summary>
        /// Builds the dialog descriptor for a database lookup. Visible columns come from
        /// FieldVisibilities, and mapped lookup columns not already present are added hidden,
        /// compared case-sensitively here. Any exception is reduced to the generic lookup error
        /// message.
        /// </summary>
        internal override void ExecuteLookupDatabase(ValidationFormLookupBaseDatabase db, string dialogTitle)
        {
            try
            {
                CEScriptObjects.SCLookupDialogExternalDb so = new(null, db.DatabaseId.ToString(), null)
                {
                    DialogTitle = LookupTranslation(dialogTitle),
                    ColumnHeaders = [],
                    InitialValues = [],
                    InstantSearch = true
                };

                foreach (var item in db.FieldVisibilities)
                {
                    so.ColumnHeaders.Add(new CEScriptObjects.SCGridHeader(item.Name, LookupTranslation(item.DisplayName))
                    {
                        IsVisible = true
                    });
                }

                foreach (var item in db.FieldMappings!)
                {
                    if (!so.ColumnHeaders.Any(p => p.BindingName.Equals(item.LookupName)))
                    {
                        so.ColumnHeaders.Add(new CEScriptObjects.SCGridHeader(item.LookupName)
                        {
                            IsVisible = false
                        });
                    }
                }

                switch (db.Database)
                {
                    case CEActExtraction.Settings.ExtractionTypes.LocalDatabase ld:
                        {
                            so.DatabaseType = CEScriptObjects.LookupDatabaseTypes.Local;
                            so.Delimiter = ld.Delimiter;

                            if (db.Database.ConnectionString.Substring(1, 2).Equals(":\\") || db.Database.ConnectionString.StartsWith("\\\\"))
                            {
                                so.ConnectionString = db.Database.ConnectionString;
                            }
                            else
                            {
                                so.ConnectionString = Path.Combine(Path.GetDirectoryName(DocProcess!.StoredProjects.First(p => p.ProjectId == Settings.ProjectId).ProjectPath)!, db.Database.ConnectionString);
                            }
                        }
                        break;
                    case CEActExtraction.Settings.ExtractionTypes.RelationalDatabase rd:
                        {
                            so.TableName = rd.Table;
                            so.TablePrefix = rd.Prefix;
                            so.ConnectionString = db.Database.ConnectionString;

                            switch (rd.DbType)
                            {
                                case RelationalDbTypes.MySql:
                                    so.DatabaseType = CEScriptObjects.LookupDatabaseTypes.MySql;
                                    break;
                                case RelationalDbTypes.MSSql:
                                    so.DatabaseType = CEScriptObjects.LookupDatabaseTypes.MsSql;
                                    break;
                                case RelationalDbTypes.Sqlite:
                                    so.DatabaseType = CEScriptObjects.LookupDatabaseTypes.Sqlite;
                                    break;
                                default:
                                    throw new Exception($"Unhandled database type: {rd.DbType}");
                            }
                        }
                        break;
                    default:
                        throw new Exception($"Unhandled database type: {db.Database.DatabaseType}");
                }

                // Unlike the rule lookup, the field list here follows FieldType.
                var fields = FieldType == FieldTypes.Document ? Settings.DocumentValFields : Settings.BatchValFields;

                // Only mappings marked for instant search prefill the dialog, using the field's
                // extraction Value rather than a numbered alternative. A mapped field without an
                // extraction result throws, and the dialog is not opened.
                foreach (var item in db.FieldMappings!.Where(p => p.IsInstantSearch))
                {
                    var fld = fields.First(p => p.Name.Equals(item.FieldName, StringComparison.InvariantCultureIgnoreCase));

                    if (fld.ExtractionResult == null)
                    {
                        throw new Exception($"Mapped field '{fld.Name}' does not exist for this document");
                    }

                    so.InitialValues.Add(item.LookupName, fld.ExtractionResult.Value);

                    so.ColumnHeaders.First(p => p.BindingName.Equals(item.LookupName, StringComparison.InvariantCultureIgnoreCase)).SearchValue = fld.ExtractionResult.Value;
                }

                // The database is stored for ExecuteLookupDatabaseClosed, which reads its
                // FieldMappings to write the chosen row back.
                ActiveLookupDialogDatabase = db;
                BaseParent.LookupDialog = so;
                BaseParent.IsLookupVisible = true;
                BaseParent.LookupDialogOrigin = LookupDialogOrigins.Database;
            }
            catch (Exception)
            {
                BaseParent.SendError("Message_Error_DialogLookup");
            }
        }

        /// <summary>
        /// Every mapping is written back, with no replace flag to check. Each field is marked both
        /// modified and confirmed, unlike the rule path, which clears the modified flag. After the
        /// script is notified, navigation is awaited, and then whichever field is selected is
        /// validated. A cancelled dialog only clears the stored database.
        /// </summary>
        internal override async void ExecuteLookupDatabaseClosed(CEScriptObjects.SCLookupResult result)
        {
            if (result != null && result.Results.Any())
            {
                var fields = FieldType == FieldTypes.Document ? Settings.DocumentValFields : Settings.BatchValFields;

                foreach (var map in ActiveLookupDialogDatabase.FieldMappings!)
                {
                    var fld = fields.First(p => p.Name.Equals(map.FieldName, StringComparison.InvariantCultureIgnoreCase)); ;

                    fld.ExtractionResult.Value = result.Results[map.LookupName];
                    // Only the first alternative's DisplayValue is cleared, because the value is
                    // written to ExtractionResult.Value, not to a numbered alternative.
                    fld.ExtractionResult.Alternatives.First().DisplayValue = null;
                    fld.ExtractionResult.IsValidationModified = true;
                    fld.ExtractionResult.IsValidationConfirmed = true;
                }

                BaseParent.ScriptEventHelper.ProcessLookupDialogClosed(Document, ActiveLookupDialogDatabase.Database.Name, Settings.Name, result);

                await MoveToNextField();

                SelectedField?.ValidateField(BaseParent.DocProcess, true);
            }

            ActiveLookupDialogDatabase = null;
        }

        /// <summary>
        /// The result is passed to the script unchecked, whether the dialog was confirmed or not.
        /// Navigation then moves on, and the selected field is validated.
        /// </summary>
        internal override void ExecuteLookupScriptClosed(CEScriptObjects.SCLookupResult result)
        {
            BaseParent.ScriptEventHelper.ProcessLookupDialogClosed(Document, BaseParent.LookupDialog.Name, Settings.Name, result);
            MoveToNextField();
            SelectedField?.ValidateField(BaseParent.DocProcess, true);
        }

        /// <summary>
        /// Text of the form "{Key}" has every brace removed, and the key is looked up in the
        /// "English" translation set. For example, "{Lookup_Title}" looks up "Lookup_Title". A
        /// missing language or key returns the text unchanged, as does any text that does not start
        /// with "{" or a process without translations.
        /// </summary>
        private string LookupTranslation(string res)
        {
            if (res.StartsWith("{"))
            {
                if (DocProcess?.Translations != null)
                {
                    try
                    {
                        return DocProcess?.Translations["English"].Values[res.Replace("{", "").Replace("}", "")];
                    }
                    catch (Exception)
                    {
                        return res;
                    }
                }
            }
            return res;
        }

        #endregion Methods

        #region Dispose
        /// <summary>
        /// Set after the first Dispose call, so later calls return at once.
        /// </summary>
        private bool disposedValue;


        /// <summary>
        /// With disposing true, each field view model is disposed and the field list emptied. The
        /// references to the document, settings and parent are then dropped, so BaseParent is null
        /// afterwards.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposedValue)
            {
                return;
            }

            if (disposing)
            {
                Document = null!;
                Settings = null!;
                Fields?.ForEach(p => p.Dispose());
                Fields?.Clear();
                fields = null!;
                BaseParent = null;
            }

            disposedValue = true;
        }

        #endregion Dispose
    }
}
