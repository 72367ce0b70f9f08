namespace CyteNix.Data.DocReview.Dialogs
{
    /// <summary>
    /// State for the document review batch-closing dialog; Option holds the user's choice.
    /// </summary>
    public class BatchCloseOptionsDialogViewModelD
    {
        public BatchCloseOptionsDialogViewModelD(bool canClose, string lastNote)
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
