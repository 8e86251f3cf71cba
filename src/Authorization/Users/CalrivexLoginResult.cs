using EldaRo.Authorization.Base.Users;
using EldaRo.MultiTenancy;

namespace EldaRo.Authorization.Users
{
    public enum CalrivexLoginResultType
    {
        Success = 1,
        InvalidUserNameOrEmailAddress,
        InvalidPassword,
        UserIsNotActive,
        InvalidTenancyName,
        TenantIsNotActive,
        LockedOut
    }

    /// <summary>
    /// The outcome of a login. Tenant and User are set as far as login found them.
    /// </summary>
    public class CalrivexLoginResult<TTenant, TUser>
        where TTenant : CalrivexTenant<TUser>
        where TUser : UserBase
    {
        public CalrivexLoginResult(CalrivexLoginResultType result, TTenant tenant = null, TUser user = null)
        {
            Result = result;
            Tenant = tenant;
            User = user;
        }

        public CalrivexLoginResultType Result { get; }

        public TTenant Tenant { get; }

        public TUser User { get; }
    }
}
