/*
 * A text box for one field of the validation screen whose styling and focus and key handling drive
 * the shared fields view model. Style picks a border from the field's state, and the handlers
 * update selection, review confirmation, validation and dialog visibility on the parent models,
 * then ask them to re-render the affected regions. Read-only fields ignore focus and key events.
 * Field must be set before rendering, since Id, Style and both handlers read it.
 */
namespace CyteNix.Pages.Validation.Components;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.JSInterop;
using CyteNix.Data;
using CyteNix.Data.Validation.FieldsViewModels;

[Authorize]
public partial class ValidationTextBox
{
    [Parameter]
    public FieldTextboxViewModel? Field { get; set; }

    [Parameter]
    public BaseFieldsViewModel FieldsVm { get; set; }

    [Parameter]
    public string? Label { get; set; }

    [Parameter]
    public string? TextAlignment { get; set; }

    [Parameter]
    public string Class { get; set; }

    [Parameter]
    public bool AddMargins {get;set;}

    [Inject]
    IJSRuntime JSRuntime {get; set;} = default!;

    private string Id => Field.Name;
    public string Style
    {
        get
        {
            // The order decides the look: a read-only field gets only alignment even if invalid,
            // and a selected field gets the blue border even when it is also modified or invalid.
            if (this.Field.IsReadOnly)
                return "text-align: " + this.TextAlignment + ";";
            else if (this.Field.IsSelection)
                return "text-align: " + this.TextAlignment + "; border: 1px solid #5A8DEE; margin-right: 8px;";
            else if (this.Field.IsModified == true || this.Field.IsValid == false)
            {
                return "text-align: " + this.TextAlignment + "; margin-right: 8px; border: 1px solid Red;";
            }
            else
                return "text-align: " + this.TextAlignment + "; margin-right: 8px; border: 1px solid Green;";
        }
    }

    private async void FocusIn(FocusEventArgs args)
    {
        if (!this.Field.IsReadOnly)
        {
            // The selection is held on the parent view model, so selecting this field replaces any
            // earlier one; the Fields region is refreshed so the styles are recomputed.
            this.Field.Parent.SelectedField = this.Field;
            this.Field.Parent.BaseParent.StateHasChanged.Invoke(CyteNix.Data.ViewRegions.Fields);
        }
    }

    private async void KeyUp(KeyboardEventArgs args)
    {
        if (!this.Field.IsReadOnly)
        {
            if (args.Key == "Enter")
            {
                // The first Enter on any editable field marks the whole document's review as
                // confirmed; nothing here resets it.
                if (this.FieldsVm.BaseParent.CurrentDocument.Document.IsDocReviewConfirmed == false)
                {
                    this.FieldsVm.BaseParent.CurrentDocument.Document.IsDocReviewConfirmed = true;
                }

                if (this.FieldsVm.SelectedField != null)
                {
                    // Works on the view model's selected field, which may not be this one, marking
                    // it modified before validating it against the document process.
                    this.FieldsVm.SelectedField.IsModified = true;
                    
                    await this.FieldsVm.SelectedField?.ValidateField(this.FieldsVm.DocProcess, true);

                    // Documents and Actions are refreshed only after validation has finished.
                    this.FieldsVm.BaseParent.StateHasChanged.Invoke(CyteNix.Data.ViewRegions.Documents);
                    this.FieldsVm.BaseParent.StateHasChanged.Invoke(CyteNix.Data.ViewRegions.Actions);
                }
                else
                {
                    // With no field selected, Enter moves on to the next field instead of
                    // validating.
                    await this.FieldsVm?.MoveToNextField();
                }
            }
            else  if (args.Key == "Escape")
            {
                // Escape hides the lookup dialog whichever editable field has focus.
                this.FieldsVm.BaseParent.IsLookupVisible = false;
                this.FieldsVm.BaseParent.StateHasChanged.Invoke(CyteNix.Data.ViewRegions.LookupDialog);
            }
        }
    }
}
