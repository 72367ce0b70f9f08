// Stand-in for the maker's CEActRouting library (not served here): the routing projects collection, written from its callers in src/.
namespace CEActRouting.Settings
{
    /// <summary>
    /// A loaded project and its file.
    /// </summary>
    public class Project
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string ProjectPath { get; set; }

        public Guid ProjectId { get; set; }
    }

    public static class ProjectsCollection
    {
        public static List<Project> Projects { get; } = new();

        public static Project GetItem(Guid id) => Projects.FirstOrDefault(p => p.Id == id);
    }
}
