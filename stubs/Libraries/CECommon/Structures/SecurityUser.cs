// Stand-in for the maker's CECommon library (not served here): the security entities, written from their callers in src/.
namespace CECommon.Structures
{
    /// <summary>
    /// A portal user, known by its external id within a tenant.
    /// </summary>
    public class SecurityUser
    {
        public int Id { get; set; }

        public string UserName { get; set; }

        public string Email { get; set; }

        public bool IsLocked { get; set; }

        public Guid TenantId { get; set; }

        public string UserExtId { get; set; }

        public ICollection<SecurityUserRole> UserRoles { get; set; } = new List<SecurityUserRole>();
    }

    public class SecurityUserRole
    {
        public int UserId { get; set; }

        public SecurityUser User { get; set; }

        public int RoleId { get; set; }

        public SecurityRole Role { get; set; }
    }

    /// <summary>
    /// A group of the sign-in provider, known by its external id within a tenant.
    /// </summary>
    public class SecurityGroup
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public bool IsLocked { get; set; }

        public Guid TenantId { get; set; }

        public string GroupExtId { get; set; }

        public ICollection<SecurityGroupRole> GroupRoles { get; set; } = new List<SecurityGroupRole>();
    }

    public class SecurityGroupRole
    {
        public int GroupId { get; set; }

        public SecurityGroup Group { get; set; }

        public int RoleId { get; set; }

        public SecurityRole Role { get; set; }
    }

    /// <summary>
    /// A role or department; its claims hold the rights it grants.
    /// </summary>
    public class SecurityRole
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string NormalizedName { get; set; }

        public RoleTypes RoleType { get; set; }

        public ICollection<SecurityRoleClaim> Claims { get; set; } = new List<SecurityRoleClaim>();

        public ICollection<SecurityUserRole> UserRoles { get; set; } = new List<SecurityUserRole>();

        public ICollection<SecurityGroupRole> GroupRoles { get; set; } = new List<SecurityGroupRole>();
    }

    public class SecurityRoleClaim
    {
        public SecurityRoleClaim()
        {
        }

        public SecurityRoleClaim(string claimType, string claimValue)
        {
            ClaimType = claimType;
            ClaimValue = claimValue;
        }

        public int Id { get; set; }

        public string ClaimType { get; set; }

        public string ClaimValue { get; set; }

        public SecurityRole Role { get; set; }
    }
}
