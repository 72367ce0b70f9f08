namespace CyteNix.Data.Admin
{
    /// <summary>
    /// A tenant as the tenants grid shows and edits it.
    /// </summary>
    public class TenantViewModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public Guid TenantId { get; set; }
        public bool IsActive { get; set; }
    }
}
