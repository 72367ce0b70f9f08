// Stand-in for the maker's CEImport library (not served here): ActivityContainer, written from its callers in src/.
namespace CEImport
{
    /// <summary>
    /// The activity a process step is logged for.
    /// </summary>
    public class ActivityContainer
    {
        public string Name { get; set; }

        public CECommon.ActivityTypes ActivityType { get; set; }
    }
}
