namespace CyteNix.Data.Admin
{
    /// <summary>
    /// A row of the projects list: a project with its load state and the services that run it.
    /// </summary>
    public class ProjectViewModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public bool IsActive { get; set; }
        public DateTime LastModified { get; set; }
        public string ExecutingServices { get; set; }
        public string State { get; set; }
    }
}
