using EldaRo.Authorization.Base.Users;

namespace EldaRo.MultiTenancy
{
    /// <summary>
    /// Base of an application's tenant type; TUser is the user type of that application.
    /// </summary>
    public abstract class CalrivexTenant<TUser> : TenantBase where TUser : UserBase
    {
    }
}
