namespace CyteNix.Data.Admin
{
    /// <summary>
    /// A row of the accounts and workflows lists: a project component with its project's name.
    /// </summary>
    public class ProjectComponentViewModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string ProjectName { get; set; }
    }
}
