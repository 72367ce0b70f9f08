/*
 * Base for view models that turn the extraction results of a document or a batch into validation
 * field view models. Setting Document rebuilds the fields when FieldType is Document, and setting
 * DocProcess does so when it is Batch. Both rebuilds go through the derived
 * GenerateFieldsCollection, and AddFields is the protected helper for building that list. The
 * Document setter also raises the script's document-loaded event once per document id, tracked in
 * BaseParent. For that reason FieldType, BaseParent and Settings should be set before Document or
 * DocProcess. Dispose disposes and drops the fields and clears the other references.
 */
using CECommon;
using CECommon.Interfaces;
using CECommon.Settings;
using CECommon.Structures;
using CEImport.Settings;
using CEScriptObjects;
using CyteNix.Data.Validation.FieldsViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Telerik.Blazor.Components;
using CEActValidation;
using CEActValidation.Settings;
using CEActValidation.Settings.ValidationRules;

namespace CyteNix.Data
{
    public abstract class BaseFieldsViewModel
    {
        // Temp var to save all your outputs.
        public StringBuilder StringBuilder = new StringBuilder();

        /// <summary>
        /// Created on first read of TabItems, so that property never returns null.
        /// </summary>
        List<DesignTabItem> tabItems;
        internal WorkflowDocument document;
        IDocumentProcess docProcess;
        /// <summary>
        /// Backing list for Fields. It stays null until first read and is reset to null on dispose,
        /// after which reading Fields creates a new empty list.
        /// </summary>
        protected List<FieldBaseViewModel> fields;
        protected bool disposed = false;

        internal abstract Task<bool> MoveToNextField();

        internal abstract void ExecuteLookupValidationRule(ValidationRuleLookup rule, int alternativeIndex = 0);

        internal abstract void ExecuteLookupDatabaseClosed(SCLookupResult res);

        internal abstract void ExecuteLookupScriptClosed(SCLookupResult res);

        internal abstract void ExecuteLookupValidationRuleClosed(SCLookupResult res);

        internal abstract void ExecuteLookupDatabase(ValidationFormLookupBaseDatabase db, string dialogTitle);

        internal abstract void ButtonClicked(string name);

        /// <summary>
        /// Called by the Document and DocProcess setters each time a different non-null value is
        /// bound and FieldType matches.
        /// </summary>
        internal abstract void GenerateFieldsCollection(IExtractionResults results);

        internal abstract void ExecuteLookup(ValidationFormLookupButton button);

        #region properties

        #region fields

        public abstract FieldBaseViewModel SelectedField { get; set; }

        #endregion

        public BaseBatchViewModel BaseParent { get; set; }

        /// <summary>
        /// Last validated alternative
        /// </summary>
        public IAlternative LastValidatedAlternative { get; set; }

        public List<DesignTabItem> TabItems 
        { 
            get
            {
                if (tabItems == null)
                {
                    tabItems = new List<DesignTabItem>();
                }

                return tabItems;
            }
        }

        public List<ValidationFormTab> Tabs { get; set; }

        public DesignTabItem SelectedTabItem { get; set; }

        public int SelectedTabIndex { get; set; }

        /// <summary>
        /// Current document that is getting validated
        /// </summary>
        public WorkflowDocument Document
        {
            get
            {
                return document;
            }

            set
            {
                // Reassigning the same document does nothing, so fields are not rebuilt and no
                // script event fires again.
                if (document != value) 
                {
                    document = value;

                    if (document != null)
                    {
                        if (FieldType == FieldTypes.Document && value != null)
                        {
                            this.GenerateFieldsCollection(document.ExtractionResults);
                        }

                        // BaseParent.DocumentLoadedProcessedIds makes the event fire once per
                        // document id: moving from A to B and back to A fires it for A and B only.
                        // BaseParent must be non-null here whenever Settings is set.
                        if (Settings != null && !BaseParent.DocumentLoadedProcessedIds.Contains(document.DocumentId))
                        {
                            BaseParent.DocumentLoadedProcessedIds.Add(document.DocumentId);
                            BaseParent.ScriptEventHelper.ProcessDocumentLoaded(value, Settings.Name);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Data source for the validation application
        /// </summary>
        public IDocumentProcess DocProcess
        {
            get
            {
                return docProcess;
            }

            set
            {
                if (docProcess != value)
                {
                    docProcess = value;

                    // With FieldType Document this setter only stores the value.
                    if (FieldType == FieldTypes.Batch && value != null)
                    {
                        this.GenerateFieldsCollection(docProcess.ExtractionResults);
                    }
                }
            }
        }

        public ValidationSettings Settings { get; set; }

        /// <summary>
        /// Field type
        /// </summary>
        public FieldTypes FieldType { get; set; }

        #endregion

        internal void RefreshAllFields()
        {
            BaseParent.StateHasChanged(ViewRegions.Fields);
        }

        /// <summary>
        /// Only combobox view models held directly in Fields are refreshed; fields grouped into a
        /// table view model sit in its ValidationFields instead.
        /// </summary>
        internal void RefreshAllComboboxItems()
        {
            foreach (var f in Fields.Where(p => p is FieldComboboxViewModel))
            {
                var c = f as FieldComboboxViewModel;

                c.RefreshItems();
            }
        }

        #region "Fields collection"

        public List<FieldBaseViewModel> Fields
        {
            get
            {
                if (fields == null)
                {
                    fields = new List<FieldBaseViewModel>();
                }
                return fields;
            }
        }

        /// <summary>
        /// Add a field from the validation dialog
        /// </summary>
        /// <param name="results"></param>
        /// <param name="fieldVal"></param>
        /// <param name="template"></param>
        protected void AddFields(IExtractionResults results, CEActValidation.Settings.ValidationField fieldVal, ValidationFormTemplate template, int tabIndex)
        {
            // Matches the setting to an extraction result by name, ignoring case, so "Total"
            // matches "TOTAL". The first match wins, and with no match nothing is linked or added.
            var field = results.Results.FirstOrDefault(p => p.ExtractionField.Name.Equals(fieldVal.Name, StringComparison.InvariantCultureIgnoreCase));
            if (fieldVal != null && field != null)
            {
                // The result is linked even when the field is hidden, though only visible fields
                // get a view model.
                fieldVal.ExtractionResult = field;

                if (fieldVal.IsVisible)
                {
                    // Check if field is part of a table on the validation form
                    var table = template.GetFieldTable(field.ExtractionField.Name);
                    if (table != null)
                    {
                        // FirstOrDefault returns null when no table view model has this table id,
                        // and null fails the type pattern, so a new one is created; otherwise
                        // vmTable is the existing one. Two fields of the same table therefore
                        // share one view model holding both in ValidationFields.
                        if (Fields.FirstOrDefault(p => p is FieldTableViewModel && ((FieldTableViewModel)p).Settings.Id == table.Id)
                                    is not FieldTableViewModel vmTable)
                        {
                            vmTable = new FieldTableViewModel(table, this);
                            // The backing list is non-null here because reading Fields in the
                            // condition above has created it.
                            fields.Add(vmTable);
                        }

                        vmTable.ValidationFields.Add(fieldVal);
                    }
                    else
                    {
                        // if the field is not part of a specif table on the form
                        switch (fieldVal.DesignFieldType)
                        {
                            case CEActValidation.Settings.DesignFieldTypes.CheckBox:
                                // Each standalone field records the tab index it was added for;
                                // table view models get none here.
                                Fields.Add(new FieldCheckboxViewModel(fieldVal, this) { TabIndex = tabIndex });
                                break;

                            case CEActValidation.Settings.DesignFieldTypes.ComboBox:
                                Fields.Add(new FieldComboboxViewModel(fieldVal, this)
                                { TabIndex = tabIndex });
                                break;

                            // Any design type other than CheckBox and ComboBox becomes a textbox
                            // view model.
                            default:
                                Fields.Add(new FieldTextboxViewModel(fieldVal, this)
                                { TabIndex = tabIndex });
                                break;

                        }
                    }
                }
            }
        }

        #endregion

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // A second call returns at once.
            if (this.disposed)
                return;

            if (disposing)
            {
                // Setting Document to null only clears the backing field; no rebuild or script
                // event runs for null.
                Document = null;
                Settings = null;
                // Each field is disposed before the list is cleared and dropped.
                Fields?.ForEach(p => p.Dispose());
                Fields?.Clear();
                fields = null;
                BaseParent = null;
            }

            disposed = true;
        }
    }
}
