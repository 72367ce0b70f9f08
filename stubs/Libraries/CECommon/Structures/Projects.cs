// Stand-in for the maker's CECommon library (not served here): the configuration entities, written from their callers in src/.
namespace CECommon.Structures
{
    /// <summary>
    /// A configured project with its accounts, profiles and workflows.
    /// </summary>
    public class Projects
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public bool IsActive { get; set; }

        public string Path { get; set; }

        public Guid ProjectGuid { get; set; }

        public string WorkingFolder { get; set; }

        public string LogFolder { get; set; }

        public ICollection<Accounts> Accounts { get; set; } = new List<Accounts>();

        public ICollection<Profiles> Profiles { get; set; } = new List<Profiles>();

        public ICollection<Workflows> Workflows { get; set; } = new List<Workflows>();
    }

    public class Accounts
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public Projects Project { get; set; }

        public bool IsActive { get; set; }

        public bool IsApiVisible { get; set; }

        public Guid AccountGuid { get; set; }
    }

    public class Profiles
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public Projects Project { get; set; }
    }

    public class Workflows
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public Projects Project { get; set; }

        public bool IsActive { get; set; }

        public bool IsApiVisible { get; set; }

        public string AccountGuids { get; set; }

        public Guid ObjectGuid { get; set; }
    }

    /// <summary>
    /// A processing service on a host; the Is...Pending flags ask it to start, stop, restart or abort.
    /// </summary>
    public class Services
    {
        public int Id { get; set; }

        public int ServiceIndex { get; set; }

        public string HostName { get; set; }

        public string DisplayName { get; set; }

        public Guid ServerGuid { get; set; }

        public Projects ActivatedProject { get; set; }

        public ServiceTypes ServiceType { get; set; }

        public ServiceStates State { get; set; }

        public string PollingDays { get; set; }

        public DateTime PollingStartTime { get; set; }

        public DateTime PollingEndTime { get; set; }

        public int PollingInterval { get; set; }

        public bool IsProcessNewObjects { get; set; }

        public bool IsProcessPendingBatches { get; set; }

        public bool IsProcessPendingRuleMatching { get; set; }

        public DateTime? LastMonitorUpdated { get; set; }

        public DateTime? LastLogUpdated { get; set; }

        public bool IsStartPending { get; set; }

        public bool IsStopPending { get; set; }

        public bool IsRestartPending { get; set; }

        public bool IsAbortPending { get; set; }
    }

    public class Tenants
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public Guid TenantId { get; set; }

        public bool IsActive { get; set; }
    }

    public class ExternalSystems
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string ClientSecret { get; set; }

        public bool AllowUserCreation { get; set; }

        public bool IsActive { get; set; }

        public string Notes { get; set; }

        public ICollection<ExternalSystemTenants> ExternalSystemTenants { get; set; } = new List<ExternalSystemTenants>();
    }

    /// <summary>
    /// A tenant (Tenants.Id) an external system serves.
    /// </summary>
    public class ExternalSystemTenants
    {
        public int Id { get; set; }

        public int TenantId { get; set; }
    }

    public enum ServiceTypes
    {
        Gateway = 1,
        LocalForwardingAgent = 2,
        Monitor = 3,
    }

    public enum ServiceStates
    {
        Stopped = 0,
    }
}
