/*
 * Three zone header styles, matching the DocReview set member for member.
 */
namespace CyteNix.Data.Validation.ImageViewerViewModels
{
    public enum ZoneHeaderTypes
    {
        DescriptionValue,
        FieldName,
        NoHeader
    }
}
