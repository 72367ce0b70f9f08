/*
 * Five search scopes; lacking an access modifier, the enum is internal.
 */
namespace CyteNix.Data.ZoneSelection.ImageViewerViewModels 
{
    // different searching locations
    enum SearchLocations
    {
        Page,
        Document,
        Batch,
        BatchInvalid,
        Global
    }
}
