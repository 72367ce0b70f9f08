/*
 * Handles the grid that edits the rows of a table field in a validation form. Grid create and
 * clear commands add a row to or empty the bound Field, then re-render. Field state decides the
 * cell style. Focusing an editable cell stores that cell's field in Parent.SelectedField. Enter
 * then validates whichever field was stored there, so KeyUp depends on FocusIn having run first.
 * Escape hides the lookup dialog held two levels up.
 */
using CyteNix.Data;
using CyteNix.Data.Validation.FieldsViewModels;
using CyteNix.Pages.Validation;
using CEActValidation;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Telerik.Blazor.Components;


namespace CyteNix.Pages.Validation.Components;

[Authorize]
public partial class ValidationGrid
{
    [Inject]
    private IStringLocalizer<ValidationBatch> L { get; set; }

	[Parameter]
	public ValidationFormTable Table { get; set; }

    [Parameter]
    public FieldTableViewModel Field { get; set; }

    [Parameter]
    public BaseFieldsViewModel Parent { get; set; }
	

    protected TelerikGrid<FieldTableRowViewModel> Grid { get; set; }

    protected FieldTableRowViewModel currentItem { get; set; }
	
    protected async Task CloseEditor()
    {
    }

    protected void ClearHandler(GridCommandEventArgs args)
    {
        Field.ClearTable();

        // Field is changed directly rather than through the grid's own data, so the component must
        // re-render to show the emptied table.
        StateHasChanged();
    }

    protected async Task UpdateHandler(GridCommandEventArgs args)
    {
        
    }

    protected async Task CreateHandler(GridCommandEventArgs args)
    {
        Field.AddRow();

        StateHasChanged();
    }

    protected async Task DeleteHandler(GridCommandEventArgs args)
    {
        
    }
	
	public string Style
	{
		get
		{
			// The checks run in priority order. A read-only field gets no border even when
			// invalid, and a selected field stays blue even when modified.
			if (Field.IsReadOnly)
			{
                return "text-align: left;";
			}
            else if (Field.IsSelection)
            {
                return "text-align: left; border: 1px solid #5A8DEE; margin-right: 8px;";
            }
            else if (Field.IsModified || !Field.IsValid)
            {
                return "text-align: left; margin-right: 8px; border: 1px solid Red;";
            }
            else
            {
                return "text-align: left; margin-right: 8px; border: 1px solid Green;";
            }
		}
	}
	
	private async void FocusIn(FocusEventArgs args, FieldTableFieldViewModel altField)
	{
		if (!Field.IsReadOnly)
		{
			// Read-only tables never change the selection, so Enter and Escape below also do
			// nothing for them.
			Parent.SelectedField = altField;
		}
	}

    private async Task KeyUp(KeyboardEventArgs args)
    {
        if (!Field.IsReadOnly)
        {
            if (args.Key.Equals("Enter"))
            {
                // Acts on the field that FocusIn last stored, not on the cell that raised the key
                // event.
                Parent.SelectedField.IsModified = true;
                await Parent.SelectedField.ValidateField(Parent.DocProcess, true);
                StateHasChanged();
            }
            else if (args.Key.Equals("Escape"))
            {
                Parent.BaseParent.IsLookupVisible = false;
                // Only the lookup dialog region of the grandparent is redrawn, which makes the
                // hidden flag take effect.
                Parent.BaseParent.StateHasChanged(ViewRegions.LookupDialog);
            }
        }
    }
}
