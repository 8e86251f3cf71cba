using System.Threading.Tasks;
using Abp.Dependency;
using Abp.Extensions;
using EldaRo.Authorization.Users;
using EldaRo.MultiTenancy;

namespace EldaRo.Authorization.Base.Users
{
    /// <summary>
    /// Defines an external authentication source.
    /// </summary>
    public interface IExternalAuthenticationSource<TTenant,TUser>
        where TTenant : CalrivexTenant<TUser>
        where TUser : UserBase
    {
        /// <summary>
        /// Name of this source.
        /// </summary>
        string Name { get;}

        /// <summary>
        /// Used to try to login with given user name and password.
        /// Returns true  if user name and password are valid and given user can login to the system.
        /// </summary>
        /// <param name="userNameOrEmailAddress">User name or email address</param>
        /// <param name="plainPassword">Plain password</param>
        /// <param name="tenant">Tenant who wants to authenticate</param>
        /// <returns>True, if user name and password are valid</returns>
        Task<bool> TryAuthenticateAsync(string userNameOrEmailAddress, string plainPassword, TTenant tenant);
        /// <summary>
        /// Used to get/create <typeparamref name="TUser"/> in Abp system,
        /// after external/source system authentication.
        /// </summary>
        /// <param name="userNameOrEmailAddress">User name or email address</param>
        /// <param name="tenant">The tenant.</param>
        /// <returns><typeparamref name="TUser"/> object in Abp system</returns>
        Task<TUser> CreateUserAsync(string userNameOrEmailAddress, TTenant tenant);

        /// <summary>
        /// Updates given user's properties in Abp system using source system, if needed.
        /// This method is called after user is created using <see cref="CreateUserAsync"/> method.
        /// When user authenticate next time (after first creation), this method is called again.
        /// It can be used to synchronize some properties of the user with this source.
        /// </summary>
        /// <param name="user">User to be updated</param>
        /// <param name="tenant">The tenant.</param>
        Task UpdateUserAsync(TUser user, TTenant tenant);
    }
}
