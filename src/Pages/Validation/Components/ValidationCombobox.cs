/*
 * Renders a labelled, filterable Telerik combo box for a combobox field view model, with error
 * text underneath. Items are shown and selected by DisplayValue, and the chosen text is stored on
 * Field.SelectedDisplayValue. Focus, key and click events are handled on wrapper divs. A click
 * opens the list through a captured component reference, and focus makes the field the parent's
 * selected field. Enter marks the selected field as modified and validates it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using CECommon.Structures;
using CyteNix.Data.Validation.FieldsViewModels;
using Telerik.Blazor;
using Telerik.Blazor.Components;

namespace CyteNix.Pages.Validation.Components
{
    [Authorize]
    public class ValidationCombobox : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "fieldcontainer " + (AddMargins == true ? "fieldcontainermargins" : ""));
            // Handlers on the outer container receive the focus and key events that bubble up from
            // the combo box input inside it.
            builder.AddAttribute(2, "onfocusin", EventCallback.Factory.Create<FocusEventArgs>(this, (FocusEventArgs e) => FocusIn(e)));
            builder.AddAttribute(3, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, (KeyboardEventArgs e) => KeyDown(e)));
            if (!string.IsNullOrWhiteSpace(Label))
            {
                builder.OpenElement(4, "label");
                builder.AddAttribute(5, "for", Field.Name);
                builder.AddAttribute(6, "class", "fieldlabel");
                builder.AddContent(7, Label);
                builder.CloseElement();
            }

            builder.OpenElement(8, "div");
            // The field's own class comes first, then the Class parameter, separated by a space.
            builder.AddAttribute(9, "class", Field.Class + " " + Class);
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenDropdown));

            builder.OpenComponent<TelerikComboBox<ValidationListItem, string>>(11);
            builder.AddAttribute(12, "Id", Field.Name);
            builder.AddAttribute(13, "Data", (IEnumerable<ValidationListItem>)Field.Items);
            builder.AddAttribute(14, "Width", "100%");
            // Text and value both use DisplayValue, so the bound value is the shown text and not a
            // separate key; two items with the same DisplayValue cannot be told apart.
            builder.AddAttribute(15, "TextField", "DisplayValue");
            builder.AddAttribute(16, "ValueField", "DisplayValue");
            builder.AddAttribute(17, "Enabled", !Field.IsReadOnly);
            // Typing cannot produce a value outside Field.Items, and the list filters on substring
            // matches, so typing "ab" keeps "Cabin".
            builder.AddAttribute(18, "AllowCustom", false);
            builder.AddAttribute(19, "Filterable", true);
            builder.AddAttribute(20, "FilterOperator", StringFilterOperator.Contains);
            builder.AddAttribute(21, "Value", Field.SelectedDisplayValue);
            builder.AddAttribute(22, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { Field.SelectedDisplayValue = value; }));
            // ValueExpression is the expression @bind-Value would supply; it is given here because
            // Value and ValueChanged are set by hand.
            builder.AddAttribute(23, "ValueExpression", (System.Linq.Expressions.Expression<System.Func<string>>)(() => Field.SelectedDisplayValue));
            // ComboBoxRef stays null until the combo box has rendered, which is why OpenDropdown
            // checks it.
            builder.AddComponentReferenceCapture(24, value => { ComboBoxRef = (TelerikComboBox<ValidationListItem, string>)value; });
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "errtext");
            builder.AddContent(27, Field.ErrDescription);
            builder.CloseElement();
            builder.CloseElement();
        }

        [Parameter] public FieldComboboxViewModel Field { get; set; }
        [Parameter] public CyteNix.Data.BaseFieldsViewModel FieldsVm { get; set; }
        [Parameter] public string TextAlignment { get; set; }
        [Parameter] public string Label { get; set; }
        [Parameter] public string Class { get; set; }
        [Parameter] public bool AddMargins { get; set; } = false;
        TelerikComboBox<ValidationListItem, string> ComboBoxRef { get; set; }

        private void OpenDropdown()
        {
            if (!Field.IsReadOnly && ComboBoxRef != null)
            {
                ComboBoxRef.Open();
            }
        }

        /// <summary>
        /// Unlike the checkbox, this re-renders only this component, not the whole fields region.
        /// </summary>
        private void FocusIn(FocusEventArgs args)
        {
            if (Field.IsReadOnly == false)
            {
                Field.Parent.SelectedField = Field;
                StateHasChanged();
            }
        }

        private async Task KeyDown(KeyboardEventArgs args)
        {
            if (Field.IsReadOnly == false)
            {
                if (args.Key == "Enter")
                {
                    // Enter marks whichever field is selected as modified, then validates it
                    // against the fields view model's DocProcess. The ?? fallback keeps a null
                    // task from being awaited.
                    FieldsVm.SelectedField.IsModified = true;
                    // Validation is awaited, so the key handler returns after the field has
                    // been checked.
                    await (FieldsVm.SelectedField?.ValidateField(FieldsVm.DocProcess, true) ?? Task.CompletedTask);
                }
            }
        }
    }
}
