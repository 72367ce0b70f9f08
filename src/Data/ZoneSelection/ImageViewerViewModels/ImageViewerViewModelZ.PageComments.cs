/*
 * Opens the page comment dialog on the current page's first comment and hands it a save callback:
 * blank text clears all of the page's comments, otherwise the existing comment gets the text or a
 * new one stamped with the user's display name and the current time is added.
 */
using CECommon.Structures;
using CyteNix.Data.ZoneSelection.Dialogs;

namespace CyteNix.Data.ZoneSelection.ImageViewerViewModels
{
    public partial class ImageViewerViewModelZ
    {
        /// <summary>
        /// Opens the current page's comment (a new one when it has none); saving an empty text removes it.
        /// </summary>
        internal void ShowPageCommentDialog(bool isReadOnly)
        {
            ValidationPage page = CurrentValidationPage;
            if (page == null)
            {
                return;
            }
            ValidationPageComment comment = page.Comments.FirstOrDefault();
            // The callback captures page and comment, so after a first save has created a comment,
            // a later run of the same callback updates it instead of adding another.
            Parent.PageCommentDialogVm = new PageCommentDialogViewModel(comment?.Text, comment?.CreatedBy, comment?.Created, () =>
            {
                string text = Parent.PageCommentDialogVm.Comment;
                if (string.IsNullOrWhiteSpace(text))
                {
                    page.Comments.Clear();
                }
                else
                {
                    if (comment == null)
                    {
                        comment = new ValidationPageComment { CreatedBy = Parent.ClaimsGroup.UserDisplayName, Created = DateTime.Now };
                        page.Comments.Add(comment);
                    }
                    comment.Text = text;
                }
                Parent.PageCommentDialogVm = null;
                Parent.StateHasChanged?.Invoke(ViewRegions.Dialogs);
            }, isReadOnly);
            // This redraw shows the new dialog; the callback redraws again after setting the
            // dialog to null.
            Parent.StateHasChanged?.Invoke(ViewRegions.Dialogs);
        }
    }
}
