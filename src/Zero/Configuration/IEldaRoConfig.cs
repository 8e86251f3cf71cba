/*
 * Groups the configuration sections for roles, users and language management, along with the
 * entity types this configuration refers to.
 */
using Abp.Collections;
using EldaRo.Authorization.Base.Users;
using EldaRo.Authorization.Users;

namespace EldaRo.Zero.Configuration
{
    public interface IEldaRoConfig
    {
        IRoleManagementConfig RoleManagement { get; }
        IUserManagementConfig UserManagement { get; }

        ILanguageManagementConfig LanguageManagement { get; }
        IEldaRoEntityTypes EntityTypes { get; }
    }
}
