/*
 * Numbered states from Undefined through Downloadable.
 */
namespace CyteNix.Services
{
    public enum OverviewStates
    {
        Undefined = 0,
        /// <summary>
        /// All and Undefined share the value 0, so they cannot be told apart at run time, and
        /// converting 0 to a name may give either one.
        /// </summary>
        All = Undefined,
        Processing = 1,
        Queue = 2,
        Completing = 3,
        InUse = 4,
        Suspended = 5,
        ZoneSelectionModule = 6,
        DocReviewModule = 7,
        ValidationModule = 8,
        Error = 9,
        Downloadable = 10
    }
}
