namespace CyteNix.Pages
{
    /// <summary>
    /// Column ids of the overview and monitor grids (0 to 17), as GetAvailableColumns numbers them.
    /// </summary>
    public enum ColumnTypes
    {
        Id = 0,
        ActivityName = 1,
        ProcessTag1 = 2,
        ProcessTag2 = 3,
        ProcessTag3 = 4,
        ProcessTag4 = 5,
        ProcessTag5 = 6,
        Note = 7,
        Account = 8,
        Workflow = 9,
        UserCreation = 10,
        Priority = 11,
        DocumentCount = 12,
        ProcessTagDesc = 13,
        ImportObjectType = 14,
        DateCreated = 15,
        ActivityState = 16,
        TypeString = 17
    }

    /// <summary>
    /// The same column ids named after the ExternalProcessInfo members they show.
    /// </summary>
    public enum ExternalProcessInfoColumn
    {
        ProcessId = 0,
        ProcessTag1 = 2,
        ProcessTag2 = 3,
        ProcessTag3 = 4,
        ProcessTag4 = 5,
        ProcessTag5 = 6,
        ExternalProcessNote = 7,
        Account = 8,
        Workflow = 9,
        UserCreation = 10,
        Priority = 11,
        DocumentCount = 12,
        ProcessTagDescription = 13,
        ImportObjectType = 14,
        DateCreated = 15,
        ActivityStateString = 16,
        TypeString = 17
    }
}
