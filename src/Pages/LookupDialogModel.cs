/*
 * Backs a lookup dialog: the non-blank search values in the dialog's column headers go to the
 * dialog's ExecuteLookup, and each returned result row is copied by position into a Row shown in a
 * Telerik grid. Picking a row turns it back into a map from binding name to value, passes it to
 * the fields view model through the closed handler that matches ViewModel.LookupDialogOrigin, and
 * closes the dialog. Dialog data, visibility and the after-render request all live on the shared
 * ViewModel.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using CyteNix.Data;
using CyteNix.Data.Validation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using Telerik.Blazor.Components;

namespace CyteNix.Pages
{
    public class LookupDialogModel : ComponentBase
    {
        #region Injects & Params
        [Inject] IJSRuntime jsRuntime { get; set; }
        [Parameter] public ValidationBatchViewModel ViewModel { get; set; }

        #endregion

        #region Local vars

        ObservableCollection<Row> rows;
        protected TelerikGrid<Row> LookupGrid;

        #endregion

        #region General

        public Boolean? LoadingSignVisible { get; set; }
        /// <summary>
        /// Never returns null; OnClose and searches clear and refill this one instance instead of
        /// replacing it, so the grid stays bound to the same collection.
        /// </summary>
        protected ObservableCollection<Row> Rows
        {
            get
            {
                if (rows == null)
                {
                    rows = new ObservableCollection<Row>();

                }
                return rows;
            }

        }
        /// <summary>
        /// Reading this before ViewModel is set throws.
        /// </summary>
        protected CEScriptObjects.SCLookupDialog Dlg
        {
            get
            {
                return ViewModel.LookupDialog;
            }
        }

        /// <summary>
        /// Returns the search value of the header at index, or an empty string when the index is
        /// past the last header; with three headers, index 3 gives "".
        /// </summary>
        protected String GetInitSearchValue(Int32 index)
        {
            if (index < ViewModel.LookupDialog.ColumnHeaders.Count)
            {
                return ViewModel.LookupDialog.ColumnHeaders[index].SearchValue;
            }
            return "";
        }

        #endregion

        #region events

        /// <summary>
        /// Clearing InitialValues matters because NotifyStateHasChanged starts a search when
        /// InstantSearch is on and any initial value is non-blank, so leftovers would search again
        /// on the next refresh.
        /// </summary>
        public void OnClose()
        {
            Dlg.InitialValues.Clear();
            Rows.Clear();
            ViewModel.IsLookupVisible = false;
            LoadingSignVisible = false;
        }

        /// <summary>
        /// A null row does nothing and leaves the dialog open.
        /// </summary>
        public void ItemSelectedHandler(Row row)
        {
            Dictionary<String, String> result = new Dictionary<string, string>();
            if (row != null)
            {
                // Header i is read from property Field{i}, so header order must match result
                // column order; with more than 25 headers GetProperty returns null and this
                // throws, and a repeated BindingName makes Add throw.
                for (Int32 i = 0; i < Dlg.ColumnHeaders.Count; i++)
                {
                    result.Add(Dlg.ColumnHeaders[i].BindingName, row.GetType().GetProperty($"Field{i}").GetValue(row, null).ToString());
                }

                // An origin with no case here calls no handler, but the dialog is still closed.
                switch (ViewModel.LookupDialogOrigin)
                {
                    case LookupDialogOrigins.Database:
                        ViewModel.FieldsViewModel.ExecuteLookupDatabaseClosed(new CEScriptObjects.SCLookupResult(result));
                        break;
                    case LookupDialogOrigins.Script:
                        ViewModel.FieldsViewModel.ExecuteLookupScriptClosed(new CEScriptObjects.SCLookupResult(result));
                        break;
                    case LookupDialogOrigins.ValidationRule:
                        ViewModel.FieldsViewModel.ExecuteLookupValidationRuleClosed(new CEScriptObjects.SCLookupResult(result));
                        break;

                }
                OnClose();
            }
        }

        /// <summary>
        /// The lookup runs on a thread-pool thread and returns to the renderer only to swap the
        /// rows; afterwards it asks OnAfterRenderAsync for one extra render.
        /// </summary>
        internal async Task OnLookupSearchRecords()
        {

            await Task.Run(async () =>
            {
                try
                {

                    Dictionary<String, String> searchValues = new Dictionary<string, string>();
                    // Blank search values are left out, so with every header blank the lookup gets
                    // an empty map.
                    for (Int32 i = 0; i < Dlg.ColumnHeaders.Count; i++)
                    {
                        if (string.IsNullOrWhiteSpace(Dlg.ColumnHeaders[i].SearchValue) == false)
                        {
                            searchValues.Add(Dlg.ColumnHeaders[i].BindingName, Dlg.ColumnHeaders[i].SearchValue);
                        }
                    }

                    List<CECommon.Structures.ResultRow> res = Dlg.ExecuteLookup(searchValues);

                    List<Row> newRows = new List<Row>();

                    foreach (CECommon.Structures.ResultRow resultRow in res)
                    {
                        Row row = new Row();
                        // Result values fill Field0, Field1 and so on by position; a result row
                        // with more than 25 values throws here and ends up in the catch.
                        for (Int32 i = 0; i < resultRow.Results.Count; i++)
                        {
                            row.GetType().GetProperty($"Field{i}").SetValue(row, resultRow.Results[i]);
                        }
                        newRows.Add(row);
                    }

                    // The bound collection is only changed on the renderer's thread.
                    await InvokeAsync(() =>
                    {
                        Rows.Clear();
                        foreach (Row newRow in newRows)
                        {
                            Rows.Add(newRow);
                        }
                    });

                }
                catch (Exception e)
                {
                    // Rows is only touched after every result row is built, so on failure the grid
                    // keeps its previous rows.
                    Serilog.Log.Error(e, "Error performing lookup");
                    ViewModel.SendError(ViewModel.GetTranslation("Message_Error_Lookup"));
                }
                await InvokeAsync(() =>
                {
                    StateHasChanged();
                });

            });
            StateHasChanged();

            // OnAfterRenderAsync reads this value and re-renders once.
            ViewModel.AfterRenderAction = AfterRenderActions.RefreshLookup;
        }

        /// <summary>
        /// Searches first only when the dialog exists, InstantSearch is on and at least one initial
        /// value is non-blank, then queues a render without awaiting it.
        /// </summary>
        public async Task NotifyStateHasChanged()
        {
            if (Dlg != null)
            {
                if (Dlg.InitialValues.Any(p => !string.IsNullOrWhiteSpace(p.Value)) && Dlg.InstantSearch)
                {
                    await OnLookupSearchRecords();
                }
            }
            _ = InvokeAsync(StateHasChanged);
        }

        protected override Task OnAfterRenderAsync(bool firstRender)
        {
            if (ViewModel.AfterRenderAction == AfterRenderActions.RefreshLookup)
            {
                // Reset before re-rendering so the extra render does not request yet another one.
                ViewModel.AfterRenderAction = AfterRenderActions.None;
                StateHasChanged();
            }
            return base.OnAfterRenderAsync(firstRender);
        }

        #endregion
        /// <summary>
        /// Fixed grid row of 25 string columns, Field0 to Field24, each starting as an empty
        /// string; the code reads and writes them by the name Field{i}, so the names must keep that
        /// pattern.
        /// </summary>
        public class Row
        {
            public String Field0 { get; set; } = "";
            public String Field1 { get; set; } = "";
            public String Field2 { get; set; } = "";
            public String Field3 { get; set; } = "";
            public String Field4 { get; set; } = "";
            public String Field5 { get; set; } = "";
            public String Field6 { get; set; } = "";
            public String Field7 { get; set; } = "";
            public String Field8 { get; set; } = "";
            public String Field9 { get; set; } = "";
            public String Field10 { get; set; } = "";
            public String Field11 { get; set; } = "";
            public String Field12 { get; set; } = "";
            public String Field13 { get; set; } = "";
            public String Field14 { get; set; } = "";
            public String Field15 { get; set; } = "";
            public String Field16 { get; set; } = "";
            public String Field17 { get; set; } = "";
            public String Field18 { get; set; } = "";
            public String Field19 { get; set; } = "";
            public String Field20 { get; set; } = "";
            public String Field21 { get; set; } = "";
            public String Field22 { get; set; } = "";
            public String Field23 { get; set; } = "";
            public String Field24 { get; set; } = "";
        }

    }
}
