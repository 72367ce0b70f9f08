/*
 * Four zone header styles; Preview, at 3, exists only in this set.
 */
namespace CyteNix.Data.ZoneSelection.ImageViewerViewModels
{
    public enum ZoneHeaderTypes
    {
        DescriptionValue,
        FieldName,
        NoHeader,
        Preview
    }
}
