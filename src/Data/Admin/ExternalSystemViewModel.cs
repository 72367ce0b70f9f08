namespace CyteNix.Data.Admin
{
    /// <summary>
    /// An external system as the external systems grid shows and edits it: the names of the
    /// tenants it serves, joined for display and filtering. ClientSecret holds only a newly typed
    /// secret; the stored one is never loaded.
    /// </summary>
    public class ExternalSystemViewModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string ClientSecret { get; set; }
        public bool AllowUserCreation { get; set; }
        public bool IsActive { get; set; }
        public string Notes { get; set; }
        public List<string> Tenants { get; set; } = [];

        public string TenantsString => string.Join(", ", Tenants);
    }
}
