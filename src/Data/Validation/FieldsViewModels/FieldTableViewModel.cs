/*
 * Edits a grid in which each ValidationField is a column and the entries of its extraction-result
 * Alternatives list are the rows, with each cell sharing its Alternative object. GenerateTable
 * builds rows from the existing alternatives while the change handler is detached. Later additions
 * and removals through Rows pass through Rows_CollectionChanged, which keeps each column's list
 * aligned with the rows. Validity, modification and the first cell needing attention are
 * recomputed from the rows on every read.
 */
using CEActValidation;
using CEActValidation.Settings;
using CECommon.Structures;
using CEStructures;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Text.Json.Serialization;

namespace CyteNix.Data.Validation.FieldsViewModels
{
    public class FieldTableViewModel : FieldBaseViewModel
    {
        public FieldTableViewModel() : base(null, null) { }
        public FieldTableViewModel(ValidationFormTable table, BaseFieldsViewModel parent) : base(null, parent)
        {
            ValidationFields = [];
            Settings = table;
        }
        [JsonIgnore]
        public ValidationFormTable Settings { get; set; }
        [JsonIgnore]
        public List<ValidationField> ValidationFields { get; set; }
        /// <summary>
        /// Keeps the columns aligned with the rows: an added row gets a new Alternative per column,
        /// and a removed row deletes the alternative at its old index from every column. Reset
        /// needs no work, and any other action throws.
        /// </summary>
        private void Rows_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            FieldTableRowViewModel Row;
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    Row = (FieldTableRowViewModel)e.NewItems[0]!;
                    foreach (ValidationField field in ValidationFields)
                    {
                        // Read-only columns start confirmed; the required and always-valid flags
                        // are copied from the column.
                        var alt = new Alternative { IsValidationConfirmed = field.IsReadOnly, IsValidationFieldRequired = field.IsRequired, IsValidationAlwaysValid = field.IsAlwaysValid };
                        Row.Fields.Add(new FieldTableFieldViewModel(field, alt, Row));
                        field.ExtractionResult.Alternatives.Add(alt);
                    }
                    goto case System.Collections.Specialized.NotifyCollectionChangedAction.Reset;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    // For example, removing row 2 of 4 removes Alternatives[2] from every column,
                    // so the later rows still match their alternatives.
                    int index = e.OldStartingIndex;
                    foreach (ValidationField field in ValidationFields)
                    {
                        field.ExtractionResult.Alternatives.RemoveAt(index);
                    }
                    goto case System.Collections.Specialized.NotifyCollectionChangedAction.Reset;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    break;
                default:
                    throw new Exception("Unhandled validation grid observablecollection action: " + e.Action.ToString());
            }

        }
        /// <summary>
        /// Created on first access, with the handler attached once.
        /// </summary>
        private ObservableCollection<FieldTableRowViewModel>? rows;
        public ObservableCollection<FieldTableRowViewModel> Rows
        {
            get
            {
                if (rows == null)
                {
                    rows = [];
                    rows.CollectionChanged += Rows_CollectionChanged;
                }
                return rows;
            }
        }
        [JsonIgnore]
        public FieldTableRowViewModel SelectedRow
        {
            get => selectedRow; set
            {
                selectedRow = value;
            }
        }

        internal void GenerateTable()
        {
            // When an empty table is allowed and every column has at most one alternative, all of
            // them blank, those entries are cleared. For example, one blank entry per column
            // yields zero rows instead of one empty row.
            if (Settings.AllowEmptyTable)
            {
                if (!ValidationFields.Any(p => p.ExtractionResult.Alternatives.Count > 1 || !string.IsNullOrWhiteSpace(p.ExtractionResult.Alternatives.FirstOrDefault()?.Value)))
                {
                    ValidationFields.ForEach(p => p.ExtractionResult.Alternatives.Clear());

                }
            }
            // The handler is detached so that adding rows built from existing alternatives does
            // not append a second set of alternatives.
            Rows.CollectionChanged -= Rows_CollectionChanged;
            // The row count comes from the first column, so at least one column must exist and
            // every column needs at least that many alternatives.
            int numrows = ValidationFields.First()!.ExtractionResult.Alternatives.Count;
            for (int rowIndex = 0; rowIndex < numrows; rowIndex++)
            {
                var row = new FieldTableRowViewModel(null, this);
                foreach (ValidationField field in ValidationFields)
                {
                    row.Fields.Add(new FieldTableFieldViewModel(field, field.ExtractionResult.Alternatives[rowIndex] as Alternative, row));


                }
                Rows.Add(row);
            }
            Rows.CollectionChanged += Rows_CollectionChanged;
        }
        [JsonIgnore]
        public Point SelectedIndex
        {
            get
            {
                for (int i = 0; i < Rows.Count; i++)
                {
                    var invalFields = Rows[i].FirstInvalidField;
                    if (invalFields != null)
                    {
                        return new Point(i, Rows[i].Fields.IndexOf(invalFields));
                    }
                }
                return new Point();
            }
        }
        [JsonIgnore]
        public FieldTableFieldViewModel? FirstInvalidField
        {
            get
            {
                for (int i = 0; i < Rows.Count; i++)
                {
                    var invalField = Rows[i].FirstInvalidField;
                    if (invalField != null)
                    {
                        return invalField;
                    }
                }
                return null;
            }
        }
        [JsonIgnore]
        public override string Value => null;
        [JsonIgnore]
        public override bool IsReadOnly => false;
        [JsonIgnore]
        public override string ErrDescription => "";
        [JsonIgnore]
        public override bool IsValid => Settings.AllowEmptyTable || Rows.Any() ? !Rows.Any(p => p.FirstInvalidField != null) : false;
        [JsonIgnore]
        public override bool IsModified { get => Rows.Any(p => p.Fields.Any(q => q.IsModified)); set { } }
        [JsonIgnore]
        public override bool IsConfirmed => !Rows.Any(p => p.FirstInvalidField != null);

        [JsonIgnore]
        public override bool IsForced { get => false; set { } }
        [JsonIgnore]
        private FieldTableRowViewModel? selectedRow;

        /// <summary>
        /// Nothing happens without a selection; each removal passes through the collection handler,
        /// which deletes the row's alternatives from every column.
        /// </summary>
        internal void RemoveRow()
        {
            if (SelectedRow != null)
            {
                // Removing the only row of a table that may not be empty adds a fresh blank row,
                // so at least one row remains. Removing any other row never adds one.
                if (rows!.IndexOf(SelectedRow) == 0)
                {
                    if (Settings.AllowEmptyTable)
                    {
                        rows.Remove(SelectedRow);
                    }
                    else
                    {
                        rows.Remove(SelectedRow);
                        if (!rows.Any())
                        {
                            AddRow();
                        }
                    }
                }
                else
                {
                    rows!.Remove(SelectedRow);
                }
            }
        }
        /// <summary>
        /// Removing from the last row down keeps the indices valid and trims each column's
        /// alternatives from the end. A table that may not be empty then gets one blank row whose
        /// cells carry an error.
        /// </summary>
        internal void ClearTable()
        {
            int end = rows!.Count;
            for (int i = end - 1; i >= 0; i--)
            {
                rows.RemoveAt(i);
            }
            if (!Settings.AllowEmptyTable)
            {
                AddRow();
                Rows[0].Fields.ForEach(p => p.Alternative.ErrDescription = "Table cannot be empty");
            }
        }

        /// <summary>
        /// Rows must have been read first; the Add handler fills the new row with one cell and
        /// alternative per column.
        /// </summary>
        internal void AddRow()
        {
            rows!.Add(new FieldTableRowViewModel(null, this));
        }
    }
}
