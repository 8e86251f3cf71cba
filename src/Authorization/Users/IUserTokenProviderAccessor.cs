/*
 * Supplies an ASP.NET Identity token provider for user types keyed by long.
 */
using Microsoft.AspNet.Identity;

namespace EldaRo.Authorization.Users
{
    public interface IUserTokenProviderAccessor
    {
        IUserTokenProvider<TUser, long> GetUserTokenProviderOrNull<TUser>() where TUser : CalrivexSysUser<TUser>;
    }
}
