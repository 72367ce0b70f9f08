/*
 * Renders a labelled checkbox for a checkbox field view model, with its error text underneath and
 * a border colour that shows the field's state. Changes are written to Field.BoolValue unless the
 * field is read-only. Focusing the box makes the field the parent's selected field and refreshes
 * the fields region. Enter confirms the document review and validates the selected field, or moves
 * to the next field when none is selected, and Escape hides the lookup dialog.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using CyteNix.Data.Validation.FieldsViewModels;

namespace CyteNix.Pages.Validation.Components
{
    [Authorize]
    public class ValidationCheckBox : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "fieldcontainer " + (AddMargins == true ? "fieldcontainermargins" : ""));
            // The label is left out when Label is null, empty or whitespace; its for attribute and
            // the input's id both use Field.Name.
            if (!string.IsNullOrWhiteSpace(Label))
            {
                builder.OpenElement(2, "label");
                builder.AddAttribute(3, "for", Field.Name);
                builder.AddAttribute(4, "class", "fieldlabel");
                builder.AddContent(5, Label);
                builder.CloseElement();
            }

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "style", "display: flex;");
            builder.OpenElement(8, "input");
            builder.AddAttribute(9, "type", "checkbox");
            builder.AddAttribute(10, "id", Field.Name);
            builder.AddAttribute(11, "checked", Field.BoolValue);
            builder.AddAttribute(12, "onfocusin", EventCallback.Factory.Create<FocusEventArgs>(this, (FocusEventArgs e) => FocusIn(e)));
            builder.AddAttribute(13, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, (KeyboardEventArgs e) => KeyUp(e)));
            builder.AddAttribute(14, "readonly", Field.IsReadOnly);
            builder.AddAttribute(15, "style", "vertical-align: middle; " + Style);
            builder.AddAttribute(16, "class", "field-checkbox k-checkbox");
            builder.AddAttribute(17, "value", BindConverter.FormatValue(Field.BoolValue));
            // The binder writes the new state onto Field.BoolValue unless the field is read-only.
            builder.AddAttribute(18, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => { if (Field.IsReadOnly != true) Field.BoolValue = value; }, Field.BoolValue));
            // Marks the onchange binder as the updater of the value attribute, so the renderer
            // keeps the rendered value in step with what the browser changed.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "errtext");
            builder.AddContent(21, Field.ErrDescription);
            builder.CloseElement();
            builder.CloseElement();
        }

        string Id => Field.Name;
        [Parameter] public FieldCheckboxViewModel Field { get; set; }
        [Parameter] public CyteNix.Data.BaseFieldsViewModel FieldsVm { get; set; }
        [Parameter] public string Label { get; set; }
        [Parameter] public string TextAlignment { get; set; }
        [Parameter] public string Class { get; set; }
        [Parameter] public bool AddMargins { get; set; } = false;

        [Inject] private IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// The checks run in order and the first match wins: read-only gets no border, then a
        /// selection gets blue, then a modified or invalid field gets red, and everything else gets
        /// green. A selected field that is also invalid therefore shows blue.
        /// </summary>
        public string Style
        {
            get
            {
                if (Field.IsReadOnly == true)
                    return "text-align: " + TextAlignment + ";";
                if (Field.IsSelection == true)
                    return "text-align: " + TextAlignment + "; border: 1px solid #5A8DEE; margin-right: 8px;";
                if (Field.IsModified == true || Field.IsValid == false)
                    return "text-align: " + TextAlignment + "; margin-right: 8px; border: 1px solid Red;";
                else
                    return "text-align: " + TextAlignment + "; margin-right: 8px; border: 1px solid Green;";
            }
        }

        /// <summary>
        /// Read-only fields never become the selected field; otherwise the field's parent records
        /// it and the fields region re-renders.
        /// </summary>
        private async void FocusIn(FocusEventArgs args)
        {
            if (Field.IsReadOnly == false)
            {
                Field.Parent.SelectedField = Field;
                Field.Parent.BaseParent.StateHasChanged(CyteNix.Data.ViewRegions.Fields);
            }
        }

        /// <summary>
        /// Handles keys only for editable fields; because the method is async void, the event
        /// callback does not wait for the validation.
        /// </summary>
        async void KeyUp(KeyboardEventArgs args)
        {
            if (Field.IsReadOnly == false)
            {
                if (args.Key == "Enter")
                {
                    // Enter first marks the current document's review as confirmed, whether or not
                    // the field later passes validation.
                    if (FieldsVm.BaseParent.CurrentDocument.Document.IsDocReviewConfirmed == false)
                    {
                        FieldsVm.BaseParent.CurrentDocument.Document.IsDocReviewConfirmed = true;
                    }

                    // Validation applies to whichever field is selected, which after FocusIn is
                    // this one. The documents and actions regions are refreshed only after
                    // validation completes.
                    if (FieldsVm.SelectedField != null)
                    {
                        FieldsVm.SelectedField.IsModified = true;
                        await FieldsVm.SelectedField?.ValidateField(FieldsVm.DocProcess, true);

                        FieldsVm.BaseParent.StateHasChanged(CyteNix.Data.ViewRegions.Documents);
                        FieldsVm.BaseParent.StateHasChanged(CyteNix.Data.ViewRegions.Actions);
                    }
                    else
                    {
                        // With no field selected, Enter moves on to the next field instead of
                        // validating.
                        await FieldsVm?.MoveToNextField();
                    }
                }
                else if (args.Key == "Escape")
                {
                    // Escape closes the lookup dialog through the base view model and refreshes
                    // only that region.
                    FieldsVm.BaseParent.IsLookupVisible = false;
                    FieldsVm.BaseParent.StateHasChanged(CyteNix.Data.ViewRegions.LookupDialog);
                }
            }
        }
    }
}
