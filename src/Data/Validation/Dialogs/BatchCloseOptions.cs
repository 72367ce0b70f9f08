/*
 * Eight batch close options; the first five match the other modules' names, order and values.
 */
namespace CyteNix.Data.Validation.Dialogs
{
    public enum BatchCloseOptions
    {
        SuspendWithChanges,
        SuspendWithoutChanges,
        Close,
        Reject,
        Delete,
        MoveToError,
        MoveToProcessed,
        ClosePartial
    }
}
