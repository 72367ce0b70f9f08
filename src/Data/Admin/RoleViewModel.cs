namespace CyteNix.Data.Admin
{
    /// <summary>
    /// A security role as the roles grid shows and edits it: the names of its modules, profiles,
    /// workflows and other actions, and each list joined for display and filtering.
    /// </summary>
    public class RoleViewModel
    {
        public int Id { get; set; }
        public string Name { get; set; } = "";
        public List<string> Modules { get; set; } = [];
        public List<string> Profiles { get; set; } = [];
        public List<string> Workflows { get; set; } = [];
        public List<string> OtherActions { get; set; } = [];
        public List<string> Projects { get; set; } = [];
        public List<string> Accounts { get; set; } = [];

        public string ModulesString => string.Join(", ", Modules);
        public string ProfilesString => string.Join(", ", Profiles);
        public string WorkflowsString => string.Join(", ", Workflows);
        public string OtherActionsString => string.Join(", ", OtherActions);
        public string ProjectsString => string.Join(", ", Projects);
        public string AccountsString => string.Join(", ", Accounts);
    }
}
