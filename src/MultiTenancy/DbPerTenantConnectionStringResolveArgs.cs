using Abp.Domain.Uow;

namespace EldaRo.MultiTenancy
{
    /// <summary>
    /// Connection string arguments for the tenant whose database is wanted; null is the host.
    /// </summary>
    public class DbPerTenantConnectionStringResolveArgs : ConnectionStringResolveArgs
    {
        public DbPerTenantConnectionStringResolveArgs(int? tenantId)
        {
            TenantId = tenantId;
        }

        public int? TenantId { get; set; }
    }
}
