// Stand-in for the maker's CEImport library (not served here): DocProcessStates, the working folders of a batch, written from its callers in src/.
namespace CEImport
{
    public enum DocProcessStates
    {
        Attachment,
        Validation,
        ZoneSelection,
        Inserted,
        Archived,
        Batches,
        ApiImport,
    }

    public static class DocProcessStatesExtensions
    {
        /// <summary>
        /// The name of the state's folder below the batch folder.
        /// </summary>
        public static string ToId(this DocProcessStates state)
        {
            return state.ToString();
        }
    }
}
