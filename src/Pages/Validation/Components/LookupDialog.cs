/*
 * Renders a lookup panel that slides up from the bottom of the page. It has a header with the
 * dialog title and a close button, above a single-selection grid of Rows. The grid's columns come
 * from the lookup dialog's column headers, and each column has a text box as its filter cell. Text
 * typed into a filter is stored on that header, and pressing Enter runs the search. The search
 * clears Rows, awaits the inherited OnLookupSearchRecords, re-renders and sets RefreshLookup as
 * the after-render action. A spinner appears only if the search is still running after 800 ms.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using CyteNix.Data;
using CyteNix.Data.Validation.FieldsViewModels;
using Telerik.Blazor;
using Telerik.Blazor.Components;

namespace CyteNix.Pages.Validation.Components
{
    [Authorize]
    public class LookupDialog : LookupDialogModel
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The style block is emitted as one markup frame at the start of every render, and the
            // wrapper classes used below depend on it.
            builder.AddMarkupContent(0, @"<style>
    .lookupdialogwrapper {
        position: fixed;
        transition: all 0.5s;
        -webkit-transition: all 0.5s;
        height: 100px;
        /*transform: translateY(+400px);*/
        flex-direction: column;
        z-index: 3;
        width: 100%
    }

    .animatelookupshow {
        animation-direction: alternate;
        -webkit-transition: all 0.5s;
        transform: translateY(-400px);
        transition: all 0.5s;
        height: 400px;
    }

    div.bottomBorder table td,
    div.bottomBorder table th {
        border: 1px solid #EBEBEB;
    }

    .k-grid tr.k-alt {
        background-color: #FAFBFB;
    }

    .usergrid {
        margin: 32px 40px 40px 40px;
        height: 100%;
    }

    .k-grid thead {
        font-size: 15px;
        font-weight: 500;
        padding-left: 32px;
    }

    .k-grid tr {
        font-family: Rubik;
        font-size: 15px;
        height: 46px;
    }

    .k-grid td, .k-grid th {
        padding-left: 32px !important;
    }

    .k-grid tbody tr:hover, .k-grid tbody tr.k-state-hover {
        background-color: #E7EDF3;
    }
</style>

");
            builder.OpenElement(1, "div");
            // Toggling animatelookupshow on IsLookupVisible slides the panel: the wrapper starts
            // 100px tall, and with the class it moves up 400px and grows to 400px, animated over
            // 0.5s by the transition.
            builder.AddAttribute(2, "class", "lookupdialogwrapper " + (ViewModel.IsLookupVisible ? "animatelookupshow" : ""));
            // LoadingSignVisible works as three states: null while a search is pending but still
            // under the spinner delay, true once the spinner is shown, and false when idle.
            // Comparing with true treats null as hidden.
            if (LoadingSignVisible == true)
            {
                builder.AddMarkupContent(3, "<div class=\"spinner\" style=\"z-index: 4;\"></div>");
            }
            // With no LookupDialog set, only the empty wrapper and possibly the spinner are
            // rendered.
            if (ViewModel.LookupDialog != null)
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "style", "height: 32px; background: ghostwhite; text-align: center; display: flex;");
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "style", "margin-left:24px");
                builder.AddContent(8, ViewModel.LookupDialog.DialogTitle);
                builder.CloseElement();
                builder.OpenElement(9, "button");
                builder.AddAttribute(10, "class", "iconbutton btnwindowclose");
                builder.AddAttribute(11, "style", "margin-left:auto;");
                // Closing only clears IsLookupVisible; the EventCallback re-renders this
                // component, which drops animatelookupshow and slides the panel back down.
                builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.IsLookupVisible = false; }));
                builder.AddMarkupContent(13, "<svg class=\"icon\" style=\"width: 36px; height: 36px;\"><use xlink:href=\"#icon-windowclose\"></use></svg>");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenComponent<TelerikGrid<Row>>(14);
                builder.AddAttribute(15, "Data", Rows);
                builder.AddAttribute(16, "Height", "100%");
                builder.AddAttribute(17, "SelectionMode", GridSelectionMode.Single);
                builder.AddAttribute(18, "Sortable", false);
                builder.AddAttribute(19, "Resizable", false);
                // The clicked item is cast with as, so an item that is not a Row reaches
                // ItemSelectedHandler as null.
                builder.AddAttribute(20, "OnRowClick", EventCallback.Factory.Create<GridRowClickEventArgs>(this, (GridRowClickEventArgs p) => { ItemSelectedHandler(p.Item as Row); }));
                builder.AddAttribute(21, "FilterMode", GridFilterMode.FilterRow);
                builder.AddAttribute(22, "ChildContent", (RenderFragment)(columnsBuilder =>
                {
                    // Each visible header becomes a column bound to the field named "Field" plus
                    // that header's own index, so hidden headers leave gaps: with header 1 hidden,
                    // the columns bind to Field0 and Field2.
                    for (int i = 0; i < ViewModel.LookupDialog.ColumnHeaders.Count; i++)
                    {
                        // The index is copied because a for loop has a single shared i. Lambdas
                        // that captured i directly would all read the final count when they run,
                        // after the loop has ended.
                        var closureVariable = i;
                        if (ViewModel.LookupDialog.ColumnHeaders[i].IsVisible)
                        {
                            columnsBuilder.OpenComponent<GridColumn>(23);
                            columnsBuilder.AddAttribute(24, "Title", ViewModel.LookupDialog.ColumnHeaders[i].Label);
                            columnsBuilder.AddAttribute(25, "Field", "Field" + i);
                            columnsBuilder.AddAttribute(26, "FilterCellTemplate", (RenderFragment<FilterCellTemplateContext>)(context => cellBuilder =>
                            {
                                cellBuilder.OpenElement(27, "div");
                                cellBuilder.AddAttribute(28, "style", "width: 100%");
                                // Key presses are caught on the div around the text box, so Enter
                                // in any filter cell starts the search.
                                cellBuilder.AddAttribute(29, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, (KeyboardEventArgs e) => { OnKeyDown(e, closureVariable); }));
                                cellBuilder.OpenComponent<TelerikTextBox>(30);
                                cellBuilder.AddAttribute(31, "Value", GetInitSearchValue(closureVariable));
                                // Typed text is only stored on the header's SearchValue; nothing
                                // is searched until Enter is pressed.
                                cellBuilder.AddAttribute(32, "ValueChanged", EventCallback.Factory.Create<string>(this, (string s) => { ViewModel.LookupDialog.ColumnHeaders[closureVariable].SearchValue = s; }));
                                cellBuilder.AddAttribute(33, "Width", "100%");
                                cellBuilder.CloseComponent();
                                cellBuilder.CloseElement();
                            }));
                            columnsBuilder.CloseComponent();
                        }
                    }
                }));
                // Stores the rendered grid instance in LookupGrid once the grid exists.
                builder.AddComponentReferenceCapture(34, value => { LookupGrid = (TelerikGrid<Row>)value; });
                builder.CloseComponent();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Runs as async void from the key callback, so the callback returns without waiting for
        /// the search, and an exception from the search does not come back to the caller.
        /// </summary>
        async void OnKeyDown(KeyboardEventArgs args, int index)
        {
            if (args.Key.Equals("Enter") == true)
            {
                await OnLookupSearchRecordsAsync();
            }
        }

        /// <summary>
        /// The order matters: LoadingSignVisible is set to null before ShowSpinner starts, so the
        /// delayed check can tell the search is still running. For example, a 300 ms search sets
        /// false before the 800 ms check, so no spinner appears. A 2 s search still leaves null at
        /// 800 ms, so the spinner shows until the final render.
        /// </summary>
        private async Task OnLookupSearchRecordsAsync()
        {
            LoadingSignVisible = null;
            // ShowSpinner is started without awaiting, so its 800 ms delay runs alongside the
            // search.
            ShowSpinner();
            Rows.Clear();

            await OnLookupSearchRecords();

            LoadingSignVisible = false;

            // This render hides the spinner and shows the rows present after the search.
            StateHasChanged();

            // RefreshLookup is set only after StateHasChanged has been called, once the search has
            // completed.
            ViewModel.AfterRenderAction = AfterRenderActions.RefreshLookup;
        }

        /// <summary>
        /// Shows the spinner only if LoadingSignVisible is still null after 800 ms, that is, if the
        /// search that set it to null has not yet finished.
        /// </summary>
        private async Task ShowSpinner()
        {
            await Task.Delay(800);
            if (LoadingSignVisible == null)
            {
                LoadingSignVisible = true;
                StateHasChanged();
            }
        }
    }
}
