/*
 * Creates or migrates the host database and a given tenant's database.
 */
using EldaRo.Authorization.Base.Users;

namespace EldaRo.MultiTenancy
{
    public interface ICalrivexDbMigrator
    {
        void CreateOrMigrateForHost();
        void CreateOrMigrateForTenant(TenantBase tenant);
    }
}
