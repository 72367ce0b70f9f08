/*
 * Holds the batch close dialog's state: whether closing is allowed, the note prefilled from the
 * last one, the chosen option and its visibility.
 */
using CEImport;

namespace CyteNix.Data.ZoneSelection.Dialogs
{
    public class BatchCloseOptionsDialogViewModelZ
    {
        public BatchCloseOptionsDialogViewModelZ(bool canClose, string lastNote)
        {
            CanClose = canClose;
            Note = lastNote;
        }

        public string Note { get; set; }
        public BatchCloseOptions Option { get; set; }

        public bool CanClose { get; set; }
        public bool IsVisible { get; set; }

    }
}
