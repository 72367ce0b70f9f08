// Stand-in for the maker's CECommon library (not served here): UpdateResult and UpdateError, written from their callers in src/.
// In namespace CyteNix because their callers, in CyteNix.* namespaces, use them without a using.
namespace CyteNix
{
    /// <summary>
    /// Outcome of an update: Succeeded, or the errors that stopped it.
    /// </summary>
    public class UpdateResult
    {
        public bool Succeeded { get; set; }

        public List<UpdateError> Errors { get; } = new List<UpdateError>();
    }

    public class UpdateError
    {
        public UpdateError()
        {
        }

        public UpdateError(string description)
        {
            Description = description;
        }

        public string Description { get; set; }
    }
}
