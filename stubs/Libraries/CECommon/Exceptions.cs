// Stand-in for the maker's CECommon library (not served here): its exceptions, written from their callers in src/.
namespace CECommon
{
    /// <summary>
    /// A process changed since the caller read it.
    /// </summary>
    public class StateOutOfSynchException : Exception
    {
    }

    /// <summary>
    /// A process is held by another user.
    /// </summary>
    public class StateLockedException : Exception
    {
    }
}

namespace CECommon.Exceptions
{
    public class AccessDeniedException : Exception
    {
        public AccessDeniedException(string message) : base(message)
        {
        }
    }

    public class ResourceNotFoundException : Exception
    {
        public ResourceNotFoundException(string message) : base(message)
        {
        }
    }
}
