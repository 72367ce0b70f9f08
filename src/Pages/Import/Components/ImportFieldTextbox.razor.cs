/*
 * Renders one import field as a label and a hand-built text input that carries Telerik classes and
 * is two-way bound to the field's Value. An error line follows when the field reports one. The
 * Style property derives an inline style from the field's flags, checked in a fixed order.
 */
using CyteNix.Data.ImportBatch.FieldsViewModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace CyteNix.Pages.Import.Components
{
	[Authorize]
	public class ImportFieldTextBox : ComponentBase
	{
		private string Id
		{
			get { return Field.Name; }
		}

		[Parameter]
		public ImportFieldTextboxViewModel Field { get; set; }

		[Parameter]
		public ImportFieldsViewModel FieldsVm { get; set; }

		[Parameter]
		public string Label { get; set; }

		[Parameter]
		public string TextAlignment { get; set; }

		[Parameter]
		public string Class { get; set; }

		[Parameter]
		public bool AddMargins { get; set; }

		[Inject]
		private IJSRuntime JSRuntime { get; set; }

		public string Style
		{
			// Read-only wins over selection, and selection wins over validity: a read-only invalid
			// field gets only text-align, and a selected invalid field gets the blue border, not
			// the red one. TextAlignment is inserted as given, so a null value yields "text-align:
			// ;".
			get
			{
				if (Field.IsReadOnly)
				{
					return $"text-align: {TextAlignment};";
				}
				else if (Field.IsSelection)
				{
					return $"text-align: {TextAlignment}; border: 1px {"solid"} {"#5A8DEE"}; margin-right: {"8px"};";
				}
				else if (!Field.IsValid)
				{
					return $"text-align: {TextAlignment}; margin-right: {"8px"}; border: 1px {"solid"} {"Red"};";
				}
				else
				{
					return $"text-align: {TextAlignment}; margin-right: {"8px"}; border: 1px {"solid"} {"Green"};";
				}
			}
		}

		private async void FocusIn(FocusEventArgs args)
		{
		}

		private void KeyUp(KeyboardEventArgs args)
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

			builder.OpenElement(6, "span");
			builder.AddAttribute(7, "class", "k-textbox k-input fieldtextbox k-valid telerik-blazor k-input-solid k-rounded-md k-input-md");

			builder.OpenElement(8, "input");
			builder.AddAttribute(9, "id", "7fca8b1e-a5a6-405c-87a8-96bf8b242efc");
			builder.AddAttribute(10, "data-id", "4a316ec1-fb1b-4860-bdb3-76f0d8a78c0d");
			builder.AddAttribute(11, "autocomplete", "off");
			builder.AddAttribute(12, "spellcheck", "false");
			builder.AddAttribute(13, "readonly", Field.IsReadOnly);
			builder.AddAttribute(14, "class", "k-input-inner");
			builder.AddAttribute(15, "tabindex", "0");
			// Together with the onchange binder this acts as a hand-written @bind: BindConverter
			// formats the current Value, and the binder writes the input's text back into
			// Field.Value when the browser fires change.
			builder.AddAttribute(16, "value", BindConverter.FormatValue(Field.Value));
			builder.AddAttribute(17, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => Field.Value = value, Field.Value));
			// This marks value as an attribute the browser itself changes through onchange, so the
			// renderer keeps the typed text and the re-rendered Value in step.
			builder.SetUpdatesAttributeName("value");
			builder.CloseElement();

			// Closes the span first, then the importdiv wrapper.
			builder.CloseElement();
			builder.CloseElement();

			if (!string.IsNullOrWhiteSpace(Field.ErrDescription))
			{
				builder.OpenElement(18, "div");
				builder.AddAttribute(19, "class", "errimptext");
				builder.AddContent(20, Field.ErrDescription);
				builder.CloseElement();
			}
		}
	}
}
