/*
 * Carries a page comment with its creator and creation time, plus a read-only flag and a close
 * callback. A null creator becomes an empty string, so the display checks need no null handling.
 */
using System;

namespace CyteNix.Data.ZoneSelection.Dialogs
{
    /// <summary>
    /// Encapsulates the state and helper logic associated with the global page comment dialog.
    /// </summary>
    public class PageCommentDialogViewModel
    {
        public PageCommentDialogViewModel(string comment, string createdBy, DateTime? created, Action closeAction, bool isReadOnly = false)
        {
            Comment = comment;
            CreatedBy = createdBy ?? string.Empty;
            Created = created;
            CloseAction = closeAction;
            IsReadOnly = isReadOnly;
        }

        public string Comment { get; set; }
        public string CreatedBy { get; }
        public DateTime? Created { get; }
        /// <summary>
        /// Formats as day-month-year with 24-hour time and seconds; an absent timestamp shows as an
        /// empty string.
        /// </summary>
        public string CreatedDisplay => Created?.ToString("dd-MM-yyyy HH:mm:ss") ?? string.Empty;
        public bool HasMetadata => !string.IsNullOrWhiteSpace(CreatedBy) || Created.HasValue;
        internal Action CloseAction { get; set; }
        public bool IsReadOnly { get; set; }
    }
}
