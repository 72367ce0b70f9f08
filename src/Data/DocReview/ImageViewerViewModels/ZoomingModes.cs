/*
 * Five zoom modes; None is 0 and thus the enum's default.
 */
namespace CyteNix.Data.DocReview.ImageViewerViewModels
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
