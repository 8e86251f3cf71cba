using System.Collections.Generic;

namespace EldaRo.Zero.Configuration
{
    public interface IRoleManagementConfig
    {
        /// <summary>
        /// List of all defined static roles.
        /// </summary>
        List<StaticRoleDefinition> StaticRoles { get; }
    }
}
