/*
 * Permission setting type that adds no members to PermissionSetting.
 */
namespace EldaRo.Authorization.Base.Permissions
{
    public class DataPermission : PermissionSetting
    {
    }
}
