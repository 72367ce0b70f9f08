// Stand-in for the maker's CEImport library (not served here): UpdateDbException, written from its callers in src/.
namespace CEImport.Exceptions
{
    /// <summary>
    /// A database update failed.
    /// </summary>
    public class UpdateDbException : Exception
    {
        public UpdateDbException(string message) : base(message)
        {
        }
    }
}
