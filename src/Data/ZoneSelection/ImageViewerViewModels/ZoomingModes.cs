/*
 * Five zoom modes matching the other modules; None is the default.
 */
namespace CyteNix.Data.ZoneSelection.ImageViewerViewModels
{
    public enum ZoomingModes
    {
        None,
        AutoZoom,
        KeepZoom,
        PageWhole,
        PageWidth
    }
}
