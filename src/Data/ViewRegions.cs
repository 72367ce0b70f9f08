/*
 * Thirteen view regions with All first, so an unset value means All. The members are plain values,
 * not flags.
 */
namespace CyteNix.Data
{
    public enum ViewRegions
    {
        All,
        Fields,
        LookupDialog,
        Zones,
        Image,
        Actions,
        ActiveDocIntoView,
        ActiveSearchResultIntoView,
        ActiveZoneIntoView,
        ImageOverlay,
        Documents,
        Dialogs,
        ZoomToSelectedField
    }
}
