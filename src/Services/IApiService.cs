/*
 * An interface with one async call that returns a possibly null list of Projects.
 */
namespace CyteNix.Services
{
    using CECommon.Structures;

    public interface IApiService
    {
        Task<List<Projects>?> GetApiProjectsAsync();
    }
}
