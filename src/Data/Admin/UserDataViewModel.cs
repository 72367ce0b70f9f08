namespace CyteNix.Data.Admin
{
    /// <summary>
    /// A user (or a group, by GroupName) as the users and groups grids show and edit it: its lock
    /// flag, tenant, and the names of its roles and departments, each list joined for display and
    /// filtering.
    /// </summary>
    public class UserDataViewModel
    {
        public int Id { get; set; }
        public string UserName { get; set; }
        public string GroupName { get; set; }
        public string Email { get; set; }
        public bool IsLocked { get; set; }
        public string TenantId { get; set; }
        public List<string> UserRoles { get; set; } = [];
        public List<string> DepartmentRoles { get; set; } = [];

        public string UserRolesString => string.Join(", ", UserRoles);
        public string DepartmentRolesString => string.Join(", ", DepartmentRoles);
    }
}
