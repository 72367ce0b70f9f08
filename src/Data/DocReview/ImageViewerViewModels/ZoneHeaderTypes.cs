/*
 * Three zone header styles numbered 0 to 2; DescriptionValue is the default.
 */
namespace CyteNix.Data.DocReview.ImageViewerViewModels
{
    public enum ZoneHeaderTypes
    {
        DescriptionValue,
        FieldName,
        NoHeader
    }
}
