/*
 * Gives synchronous callers a way to log a user in by running the login manager's asynchronous
 * login to completion and returning its result.
 */
using Abp.Threading;
using EldaRo.Authorization.Roles;
using EldaRo.MultiTenancy;

namespace EldaRo.Authorization.Users
{
    /// <summary>
    /// Defines extension methods for <see cref="CalrivexLogInManager{TTenant,TRole,TUser}"/>.
    /// </summary>
    public static class CalrivexLogInManagerExtensions
    {
        /// <summary>
        /// Performs user login.
        /// </summary>
        public static CalrivexLoginResult<TTenant, TUser> Login<TTenant, TRole, TUser>(
            this CalrivexLogInManager<TTenant, TRole, TUser> logInManager,
            string userNameOrEmailAddress, string plainPassword, string tenancyName = null, bool shouldLockout = true)
            where TTenant : CalrivexTenant<TUser>
            where TRole : CalrivexSysRole<TUser>, new()
            where TUser : CalrivexSysUser<TUser>
        {
            // RunSync blocks the calling thread until LoginAsync finishes. Every argument passes
            // through unchanged, so an omitted tenancyName reaches LoginAsync as null and
            // shouldLockout as true.
            return AsyncHelper.RunSync(() => logInManager.LoginAsync(userNameOrEmailAddress, plainPassword, tenancyName, shouldLockout));
        }
    }
}
