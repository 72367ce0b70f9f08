/*
 * Holds the state of a close-options choice. The constructor copies the permission and visibility
 * flags and the previous note into settable properties, which callers read back after editing.
 */
namespace CyteNix.Data.Validation.Dialogs
{
    public class BatchCloseOptionsDialogViewModel
    {
        public BatchCloseOptionsDialogViewModel(bool canClose,bool canClosePartial, bool isPartialVisible,string lastNote,bool isDeleteVisible, bool isMoveToVisible, bool isRejectVisible)
        {
            CanClose = canClose;
            CanClosePartial = canClosePartial;
            IsPartialVisible = isPartialVisible;
            Note = lastNote;
            IsDeleteVisible = isDeleteVisible;
            IsMoveToVisible = isMoveToVisible;
            IsRejectVisible = isRejectVisible;
        }
        public string? Note { get; set; }
        /// <summary>
        /// The constructor does not set this, so it holds the enum's default value until a caller
        /// assigns it; IsVisible likewise starts false.
        /// </summary>
        public BatchCloseOptions Option { get; set; }
        public bool CanClose { get; set; }
        public bool CanClosePartial { get; set; }
        public bool IsPartialVisible { get; set; }
        public bool IsDeleteVisible { get; set; }
        public bool IsMoveToVisible { get; set; }
        public bool IsRejectVisible { get; set; }
        public bool IsVisible { get; set; }
    }
}
