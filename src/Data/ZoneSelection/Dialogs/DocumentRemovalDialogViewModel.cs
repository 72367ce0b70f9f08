/*
 * State for a document-removal dialog. The title, message, the choice to offer detaching children,
 * and the close callback are fixed at construction. The refusal-grounds text, the comment and the
 * DetachChildren flag start empty or false and remain settable.
 */
using System;

namespace CyteNix.Data.ZoneSelection.Dialogs
{
    public class DocumentRemovalDialogViewModel
    {
        public DocumentRemovalDialogViewModel(string title, string message, bool showDetachChildren, Action<string, string, bool> closeAction)
        {
            Title = title;
            Message = message;
            ShowDetachChildren = showDetachChildren;
            CloseAction = closeAction;
        }

        public string RefusalGroundsFromRemoving { get; set; } = string.Empty;
        public string CommentFromRemoving { get; set; } = string.Empty;
        public string Title { get; }
        public string Message { get; }
        public bool ShowDetachChildren { get; }
        public bool DetachChildren { get; set; }
        public Action<string, string, bool> CloseAction { get; }
    }
}
