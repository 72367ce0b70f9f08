/*
 * Five batch close options, identical in names and values to DocReview's.
 */
namespace CyteNix.Data.ZoneSelection.Dialogs
{
    public enum BatchCloseOptions
    {
        SuspendWithChanges,
        SuspendWithoutChanges,
        Close,
        Reject,
        Delete
    }
}
