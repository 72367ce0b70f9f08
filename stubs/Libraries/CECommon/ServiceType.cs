// Stand-in for the maker's CECommon library (not served here): ServiceType, written from its callers in src/.
namespace CECommon
{
    /// <summary>
    /// The executing-assembly value a processing (poll) service runs as.
    /// </summary>
    public static class ServiceType
    {
        public const ExecutingAssembly Zap = ExecutingAssembly.PollService;
    }
}
