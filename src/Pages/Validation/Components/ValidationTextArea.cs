/*
 * Declares a text area component whose render tree is empty, so it draws nothing; its parameters
 * are a combobox field view model, a text alignment and a label.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using CEActValidation.Settings.ValidationRules;
using CyteNix.Data.Validation.FieldsViewModels;

namespace CyteNix.Pages.Validation.Components
{
    [Authorize]
    public class ValidationTextArea : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
        }

        [Parameter] public FieldComboboxViewModel Field { get; set; }
        [Parameter] public string TextAlignment { get; set; }
        [Parameter] public string Label { get; set; }

        /// <summary>
        /// On Enter, starts validation of Field with its parent's DocProcess and true as the second
        /// argument, without awaiting the result.
        /// </summary>
        private void KeyWasPressed(KeyboardEventArgs args)
        {
            if (args.Key == "Enter")
            {
                Field.ValidateField(Field.Parent.DocProcess, true);
            }
        }

        private void OnChanged(ChangeEventArgs args)
        {
        }

        private void FocusIn(FocusEventArgs args)
        {
            var p = Field.Parent as FieldsViewModel;
            var t = Field.Field.ValidationRule as ValidationRuleList;
        }
    }
}
