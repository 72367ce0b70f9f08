namespace CyteNix.Data.ZoneSelection.Dialogs
{
    /// <summary>
    /// Where a white or black listing applies.
    /// </summary>
    public enum BwListingOptions
    {
        CurrentDocument,
        AllDocuments
    }

    /// <summary>
    /// What to do with listing changes made in the batch.
    /// </summary>
    public enum BwListingChangesOptions
    {
        IgnoreChanges
    }
}
