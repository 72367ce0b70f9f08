/*
 * Renders one import field as a label and a Telerik combobox bound to the field's selected display
 * value, followed by an error line when the field has one. The list items supply both text and
 * value through DisplayValue. Custom entries are allowed, so the bound value can be any typed
 * string, not only an item from the list.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using CECommon.Structures;
using CyteNix.Data.ImportBatch.FieldsViewModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Telerik.Blazor.Components;

namespace CyteNix.Pages.Import.Components
{
	[Authorize]
	public class ImportFieldCombobox : ComponentBase
	{
		[Parameter]
		public ImportFieldComboboxViewModel Field { get; set; }

		[Parameter]
		public ImportFieldsViewModel FieldsVm { get; set; }

		[Parameter]
		public string Label { get; set; }

		private void FocusIn(FocusEventArgs args)
		{
		}

		private void KeyDown(KeyboardEventArgs args)
		{
		}

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "importdiv");

			builder.OpenElement(2, "label");
			builder.AddAttribute(3, "class", "importlabel");
			builder.AddContent(4, Field.Field.Name);
			builder.CloseElement();

			builder.OpenComponent<TelerikComboBox<ValidationListItem, string>>(6);
			builder.AddComponentParameter(7, "Id", Field.Name);
			builder.AddComponentParameter(8, "Data", (IEnumerable<ValidationListItem>)Field.Items);
			builder.AddComponentParameter(9, "Width", "300px");
			builder.AddComponentParameter(10, "TextField", "DisplayValue");
			builder.AddComponentParameter(11, "ValueField", "DisplayValue");
			// Read-only fields get a disabled combobox.
			builder.AddComponentParameter(12, "Enabled", !Field.IsReadOnly);
			builder.AddComponentParameter(13, "AllowCustom", true);
			builder.AddComponentParameter(14, "Value", Field.SelectedDisplayValue);
			// ValueChanged writes the new text straight into SelectedDisplayValue, and
			// ValueExpression names that same property so the combobox can tie validation to it.
			builder.AddComponentParameter(15, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { Field.SelectedDisplayValue = value; }));
			builder.AddComponentParameter(16, "ValueExpression", (Expression<Func<string>>)(() => Field.SelectedDisplayValue));
			builder.CloseComponent();

			builder.CloseElement();

			// The error block is added only for a non-blank ErrDescription and sits after the
			// wrapping div, not inside it.
			if (!string.IsNullOrWhiteSpace(Field.ErrDescription))
			{
				builder.OpenElement(17, "div");
				builder.AddAttribute(18, "class", "errimptext");
				builder.AddContent(19, Field.ErrDescription);
				builder.CloseElement();
			}
		}
	}
}
