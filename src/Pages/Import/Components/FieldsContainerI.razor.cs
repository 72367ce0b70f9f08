/*
 * Builds the import field list in code by picking a control for each field view model from its
 * runtime type: a combobox component, a plain checkbox input or a textbox component. Combobox and
 * textbox components also receive the shared fields view model. Before each control is emitted,
 * the matched field's DisplayName is set from its underlying field's name. Fields of any other
 * type render nothing.
 */
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Authorization;
using CyteNix.Data.ImportBatch.FieldsViewModels;

namespace CyteNix.Pages.Import.Components
{
	[Authorize]
	public class FieldsContainerI : ComponentBase
	{
		[Parameter]
		public ImportFieldsViewModel FieldsViewModel { get; set; }

		public void NotifyStateHasChanged()
		{
			InvokeAsync(StateHasChanged);
		}

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			// Rendering needs a non-null FieldsViewModel with a Fields collection, otherwise the
			// foreach throws.
			foreach (ImportFieldBaseViewModel field in FieldsViewModel.Fields)
			{
				if (field is ImportFieldComboboxViewModel combobox)
				{
					// First returns the earliest field whose underlying field name equals this
					// entry's Name and throws if none matches, and the as-cast gives null when
					// that match is of another type.
					var comboboxField = FieldsViewModel.Fields.First(p => p.Field.Name.Equals(combobox.Name)) as ImportFieldComboboxViewModel;
					comboboxField.DisplayName = field.Field.Name;

					builder.OpenComponent<ImportFieldCombobox>(0);
					builder.AddComponentParameter(1, "Field", comboboxField);
					builder.AddComponentParameter(2, "FieldsVm", FieldsViewModel);
					builder.AddComponentParameter(3, "Label", combobox.Field.Description);
					builder.CloseComponent();
				}
				else if (field is ImportFieldCheckboxViewModel checkbox)
				{
					var checkboxField = FieldsViewModel.Fields.First(p => p.Field.Name.Equals(checkbox.Name)) as ImportFieldCheckboxViewModel;
					checkboxField.DisplayName = checkbox.Field.Name;

					// Toggling the checkbox in the browser updates BoolValue through the change handler.
					builder.OpenElement(4, "input");
					builder.AddAttribute(5, "type", "checkbox");
					builder.AddAttribute(6, "id", checkbox.Name);
					// checked shows BoolValue as it was at render time, and readonly is only
					// emitted when IsReadOnly is true, because Blazor drops boolean attributes
					// whose value is false.
					builder.AddAttribute(7, "checked", checkboxField.BoolValue);
					builder.AddAttribute(8, "readonly", checkboxField.IsReadOnly);
					builder.AddAttribute(9, "style", "vertical-align: middle;");
					builder.AddAttribute(10, "class", "field-checkbox k-checkbox");
					// Changes on read-only fields are ignored, and any change value that is not a
					// boolean true is stored as false.
					builder.AddAttribute(16, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => { if (!checkboxField.IsReadOnly) checkboxField.BoolValue = e.Value is bool b && b; }));
					builder.CloseElement();
				}
				else if (field is ImportFieldTextboxViewModel textbox)
				{
					var textboxField = FieldsViewModel.Fields.First(p => p.Field.Name.Equals(textbox.Name)) as ImportFieldTextboxViewModel;
					textboxField.DisplayName = textbox.Field.Name;

					builder.OpenComponent<ImportFieldTextBox>(11);
					builder.AddComponentParameter(12, "Field", textboxField);
					builder.AddComponentParameter(13, "FieldsVm", FieldsViewModel);
					// Unlike the combobox, which is passed the field description, the textbox is
					// passed the field name as its label.
					builder.AddComponentParameter(14, "Label", textbox.Field.Name);
					builder.AddComponentParameter(15, "AddMargins", true);
					builder.CloseComponent();
				}
			}
		}
	}
}
