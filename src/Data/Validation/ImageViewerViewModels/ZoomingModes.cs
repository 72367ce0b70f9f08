/*
 * Five zoom modes; None is 0 and thus the default.
 */
namespace CyteNix.Data.Validation.ImageViewerViewModels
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
