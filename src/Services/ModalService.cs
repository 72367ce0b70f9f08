using CyteNix.Shared;

namespace CyteNix.Services
{
    /// <summary>
    /// The one popup of a circuit: a message, or a question whose action runs only on Yes. The
    /// layout's Modal shows what is set here and is told of each change through OnChange.
    /// </summary>
    public class ModalService
    {
        private Action action;

        public event Action OnChange;

        public bool IsVisible { get; private set; }
        public bool IsAlternate { get; private set; }
        public bool IsDoubleConfirm { get; private set; }
        public bool IsConfirmChecked { get; set; }
        public bool IsShowReturnToOverview { get; private set; }
        public string Title { get; private set; }
        public string Message { get; private set; }
        public ModalModel.PopupTypes PopupType { get; private set; }

        /// <summary>
        /// Asks a question. An alternate popup is a warning; a double confirm runs the action only
        /// once its check box is ticked.
        /// </summary>
        public void ShowPopupConfirm(string title, string message, Action action, bool isAlternate = false, bool isDoubleConfirm = false, bool isShowReturnToOverview = false, bool isConfirmChecked = false)
        {
            Show(ModalModel.PopupTypes.Confirm, title, message, action, isAlternate, isDoubleConfirm, isShowReturnToOverview, isConfirmChecked);
        }

        public void ShowPopupMessage(string title, string message)
        {
            Show(ModalModel.PopupTypes.Message, title, message, null, false, false, false, false);
        }

        public void Close()
        {
            IsVisible = false;
            action = null;
            OnChange?.Invoke();
        }

        /// <summary>
        /// The Yes button: closes the popup and runs its action, unless a double confirm is not
        /// ticked yet.
        /// </summary>
        public void CloseAndExecute()
        {
            if (IsDoubleConfirm && !IsConfirmChecked)
            {
                return;
            }
            Action run = action;
            Close();
            run?.Invoke();
        }

        private void Show(ModalModel.PopupTypes type, string title, string message, Action action, bool isAlternate, bool isDoubleConfirm, bool isShowReturnToOverview, bool isConfirmChecked)
        {
            PopupType = type;
            Title = title;
            Message = message;
            this.action = action;
            IsAlternate = isAlternate;
            IsDoubleConfirm = isDoubleConfirm;
            IsShowReturnToOverview = isShowReturnToOverview;
            IsConfirmChecked = isConfirmChecked;
            IsVisible = true;
            OnChange?.Invoke();
        }
    }
}
