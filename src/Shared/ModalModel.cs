/*
 * Mirrors the circuit's ModalService for the popup markup. Every shown value is read straight from
 * the service, and the buttons call its Close and CloseAndExecute. On initialization it subscribes
 * to OnChange, so a Show or Close from anywhere redraws it; Dispose unsubscribes.
 */
using Microsoft.AspNetCore.Components;
using CyteNix.Services;

namespace CyteNix.Shared
{
    /// <summary>
    /// The popup's view model: shows what the circuit's ModalService holds and redraws when it
    /// changes.
    /// </summary>
    public class ModalModel : ComponentBase, IDisposable
    {
        public enum PopupTypes
        {
            Message,
            Confirm
        }

        [Inject] protected ModalService ModalService { get; set; }

        protected bool IsVisible => ModalService.IsVisible;
        protected bool IsAlternate => ModalService.IsAlternate;
        protected bool IsDoubleConfirm => ModalService.IsDoubleConfirm;
        protected bool IsShowReturnToOverview => ModalService.IsShowReturnToOverview;
        protected string Title => ModalService.Title;
        protected string Message => ModalService.Message;
        protected PopupTypes PopupType => ModalService.PopupType;

        /// <summary>
        /// Two-way: the check box writes into the service, and CloseAndExecute reads it there
        /// before it runs a double-confirm action.
        /// </summary>
        protected bool IsConfirmChecked
        {
            get => ModalService.IsConfirmChecked;
            set => ModalService.IsConfirmChecked = value;
        }

        protected void CloseModal() => ModalService.Close();

        protected void CloseAndExecuteModal() => ModalService.CloseAndExecute();

        protected override void OnInitialized() => ModalService.OnChange += Refresh;

        /// <summary>
        /// StateHasChanged goes through InvokeAsync so the redraw runs on the component's
        /// dispatcher, whatever thread raised OnChange.
        /// </summary>
        private void Refresh() => InvokeAsync(StateHasChanged);

        public void Dispose() => ModalService.OnChange -= Refresh;
    }
}
