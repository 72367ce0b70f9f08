/*
 * Nine mouse handling modes; None is 0, the default for uninitialized fields of this type.
 */
namespace CyteNix.Data.ZoneSelection.ImageViewerViewModels
{
    public enum MouseHandlingMode
    {
        None,
        DraggingRectangles,
        ZoneSelection,
        Panning,
        Zooming,
        TextSelection,
        FixedSelection,
        MultiSelection,
        ZoomSelection
    }
}
