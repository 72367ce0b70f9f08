/*
 * Renders a removal dialog for a document, marked visible only while the bound view model holds a
 * DocumentRemovalDialogVm, so clearing that property is what hides it. The render tree is built by
 * hand. Two text boxes write refusal grounds and a comment straight into the dialog view model,
 * and an optional checkbox sets DetachChildren. Cancel, the close icon and the overlay only clear
 * the dialog. Confirm hands the three values to the dialog's CloseAction and then clears it,
 * unless that callback installed a different dialog.
 */
using System;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using CyteNix.Data.ZoneSelection;
using CyteNix.Data.ZoneSelection.Dialogs;
using Telerik.Blazor.Components;

namespace CyteNix.Pages.ZoneSelection.Components;

    [Authorize]
    public class DocumentRemovalDialog : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // This flag drives both the wrapper class and the inline display, so with no dialog
            // the markup is still emitted but hidden rather than removed from the tree.
            var visible = ViewModel?.DocumentRemovalDialogVm != null;

            // Sequence numbers are literal constants per call site because Blazor's diffing
            // matches frames by them across renders; keep each unique and never compute them in
            // loops or helpers.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "k-dialog-wrapper " + (visible ? "popupvisible" : ""));
            builder.AddAttribute(2, "style", "display: " + (visible ? "block" : "none") + ";");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "k-overlay");
            // Created with this component as receiver, so after Close runs the component
            // re-renders and picks up the now-null dialog as hidden.
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.CloseElement();

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "k-window k-centered");
            builder.AddAttribute(9, "style", "width: 470px;");
            // Keeps clicks inside the window from bubbling past it to ancestor elements.
            builder.AddEventStopPropagationAttribute(10, "onclick", true);

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "windowheader");
            builder.OpenElement(13, "div");
            builder.AddContent(14, ViewModel?.DocumentRemovalDialogVm?.Title);
            builder.CloseElement();
            builder.OpenElement(16, "button");
            builder.AddAttribute(17, "class", "iconbutton btnwindowclose");
            builder.AddAttribute(18, "style", "margin-left:auto;");
            builder.AddAttribute(19, "title", (string)L["Button_Cancel_ToolTip"]);
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddMarkupContent(21, "<svg class=\"icon\" style=\"width: 36px; height: 36px;\"><use xlink:href=\"#icon-windowclose\"></use></svg>");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(22, "<div class=\"hl\"></div>");

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "windowbody");
            builder.AddAttribute(25, "style", "display: flex; flex-direction: column;");
            // When the dialog is null the null-conditional yields null, the check fails, and the
            // unguarded dereference below is never reached.
            if (!string.IsNullOrWhiteSpace(ViewModel?.DocumentRemovalDialogVm?.Message))
            {
                builder.OpenElement(26, "div");
                builder.AddContent(27, ViewModel.DocumentRemovalDialogVm.Message);
                builder.CloseElement();
            }
            if (visible)
            {
                // The handlers below read ViewModel.DocumentRemovalDialogVm when an event fires
                // rather than this local, so input lands on whichever dialog is current at that
                // moment.
                var dialog = ViewModel.DocumentRemovalDialogVm;

                builder.OpenElement(28, "span");
                builder.AddAttribute(29, "class", "windowbodyheader");
                builder.AddContent(30, (string)L["Action_SetDescriptionValue"]);
                builder.CloseElement();
                builder.OpenComponent<TelerikTextBox>(32);
                builder.AddComponentParameter(33, "Width", "100%");
                builder.AddComponentParameter(34, "Value", dialog.RefusalGroundsFromRemoving);
                // Together with Value and ValueExpression this reproduces bind-Value by hand; the
                // expression identifies the bound property, for example for validation.
                builder.AddComponentParameter(35, "ValueChanged", EventCallback.Factory.Create<string>(this, value =>
                {
                    ViewModel.DocumentRemovalDialogVm.RefusalGroundsFromRemoving = value;
                }));
                builder.AddComponentParameter(36, "ValueExpression",
                    (Expression<Func<string>>)(() => ViewModel.DocumentRemovalDialogVm.RefusalGroundsFromRemoving));
                builder.CloseComponent();

                builder.OpenElement(37, "span");
                builder.AddAttribute(38, "class", "windowbodyheader");
                builder.AddContent(39, (string)L["Notes"]);
                builder.CloseElement();
                builder.OpenComponent<TelerikTextBox>(41);
                builder.AddComponentParameter(42, "Width", "100%");
                builder.AddComponentParameter(43, "Value", dialog.CommentFromRemoving);
                builder.AddComponentParameter(44, "ValueChanged", EventCallback.Factory.Create<string>(this, value =>
                {
                    ViewModel.DocumentRemovalDialogVm.CommentFromRemoving = value;
                }));
                builder.AddComponentParameter(45, "ValueExpression",
                    (Expression<Func<string>>)(() => ViewModel.DocumentRemovalDialogVm.CommentFromRemoving));
                builder.CloseComponent();

                // Without the checkbox, DetachChildren keeps the value the dialog was created with
                // and is still passed to CloseAction on confirm.
                if (dialog.ShowDetachChildren)
                {
                    builder.OpenElement(46, "label");
                    builder.AddAttribute(47, "class", "optiondiv");
                    builder.OpenElement(48, "input");
                    builder.AddAttribute(49, "type", "checkbox");
                    builder.AddAttribute(50, "class", "k-checkbox");
                    builder.AddAttribute(51, "checked", BindConverter.FormatValue(dialog.DetachChildren));
                    // The binder converts the change event's value to bool, with the current
                    // DetachChildren passed as the existing value.
                    builder.AddAttribute(52, "onchange", EventCallback.Factory.CreateBinder<bool>(this, value =>
                    {
                        ViewModel.DocumentRemovalDialogVm.DetachChildren = value;
                    }, dialog.DetachChildren));
                    // Marks checked as updated by the browser, so the renderer's stored attribute
                    // stays in step after the user toggles the box.
                    builder.SetUpdatesAttributeName("checked");
                    builder.CloseElement();
                    builder.AddContent(54, (string)L["DocumentRemoval_DetachChildren"]);
                    builder.CloseElement();
                }
            }
            builder.CloseElement();

            builder.AddMarkupContent(55, "<div class=\"hl\"></div>");

            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "windowfooter");
            builder.OpenElement(58, "button");
            builder.AddAttribute(59, "class", "btn btnsecondary btnpreventprop");
            builder.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddContent(61, (string)L["Button_Cancel"]);
            builder.CloseElement();
            builder.OpenElement(63, "button");
            builder.AddAttribute(64, "class", "btn btndanger btnpreventprop");
            builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Confirm));
            builder.AddMarkupContent(66, "<svg class=\"icon\"><use xlink:href=\"#icon-delete\"></use></svg>\r\n                ");
            builder.AddContent(67, (string)L["Delete"]);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Every read and write goes through this object; a null value renders the dialog hidden
        /// and makes Close and Confirm do nothing.
        /// </summary>
        [Parameter] public ZoneSelectionBatchViewModel ViewModel { get; set; }
        
        /// <summary>
        /// Cancel path: the dialog is dropped without calling CloseAction, so the entered grounds,
        /// comment and detach choice are discarded.
        /// </summary>
        private void Close()
        {
            if (ViewModel != null)
            {
                ViewModel.DocumentRemovalDialogVm = null;
            }
        }

        private void Confirm()
        {
            var vm = ViewModel?.DocumentRemovalDialogVm;
            if (vm == null) return;

            // Arguments go in the order grounds, comment, detach flag; a null CloseAction turns
            // confirm into a plain close.
            vm.CloseAction?.Invoke(vm.RefusalGroundsFromRemoving, vm.CommentFromRemoving, vm.DetachChildren);

            // Reference check so a callback that sets a follow-up dialog keeps it open; if
            // CloseAction leaves the dialog untouched, it is cleared here.
            if (ViewModel.DocumentRemovalDialogVm == vm)
            {
                ViewModel.DocumentRemovalDialogVm = null;
            }
        }

        /// <summary>
        /// Supplies every visible label and tooltip from the ZoneSelectionBatch resources, for
        /// example "Delete" and "Button_Cancel".
        /// </summary>
        [Inject] private IStringLocalizer<ZoneSelectionBatch> L { get; set; }
    }
