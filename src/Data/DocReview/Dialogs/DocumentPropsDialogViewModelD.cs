namespace CyteNix.Data.DocReview.Dialogs
{
    /// <summary>
    /// State for the document review properties dialog: the note, and the actions that confirm it
    /// or merge the document into the previous one.
    /// </summary>
    public class DocumentPropsDialogViewModelD
    {
        public DocumentPropsDialogViewModelD(string note, Action closeAction, Action mergeWithPreviousAction)
        {
            Note = note;
            CloseAction = closeAction;
            MergeWithPreviousAction = mergeWithPreviousAction;
        }

        public string Note { get; set; }
        internal Action CloseAction { get; set; }
        internal Action MergeWithPreviousAction { get; set; }
    }
}
