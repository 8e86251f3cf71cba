/*
 * Holds the external authentication source types, tried in list order at login.
 */
using Abp.Collections;

namespace EldaRo.Zero.Configuration
{
    public class UserManagementConfig : IUserManagementConfig
    {
        public ITypeList<object> ExternalAuthenticationSources { get; set; } = new TypeList();
    }
}
