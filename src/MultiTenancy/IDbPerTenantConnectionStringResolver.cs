/*
 * Adds to ABP connection string resolution an overload that takes per-tenant resolve arguments.
 */
using Abp.Domain.Uow;

namespace EldaRo.MultiTenancy
{
    public interface IDbPerTenantConnectionStringResolver : IConnectionStringResolver
    {
        string GetNameOrConnectionString(DbPerTenantConnectionStringResolveArgs args);
    }
}
