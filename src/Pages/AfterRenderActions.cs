/*
 * Seven actions to run after rendering; None, value 0, is the default.
 */
namespace CyteNix.Pages
{
    public enum AfterRenderActions
    {
        None,
        FocusSelectedField,
        ResizeCanvas,
        ActiveDocIntoView,
        ActiveSearchResultIntoView,
        ActiveZoneIntoView,
        RefreshLookup
    }
}
