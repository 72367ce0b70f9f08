/*
 * Five batch close options, implicitly numbered 0 to 4 in order.
 */
namespace CyteNix.Data.DocReview.Dialogs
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
