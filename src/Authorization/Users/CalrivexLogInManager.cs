/*
 * Checks a login in a fixed order: tenant by tenancy name, external authentication sources, the
 * user within that tenant, lockout, the stored password hash, and last whether the user is active.
 * Each failing step returns its own result type with the tenant and user found so far. Wrong
 * passwords count toward a timed lockout kept on the user row, and an accepting external source
 * may create or update that row before the lookup.
 */
using System;
using System.Threading.Tasks;
using Abp.Domain.Repositories;
using EldaRo.Authorization.Base.Users;
using EldaRo.Authorization.Roles;
using EldaRo.MultiTenancy;
using EldaRo.Zero.Configuration;
using Microsoft.AspNet.Identity;

namespace EldaRo.Authorization.Users
{
    /// <summary>
    /// Logs users in against the user and tenant repositories, trying the configured external
    /// authentication sources before the stored password.
    /// </summary>
    public class CalrivexLogInManager<TTenant, TRole, TUser>
        where TTenant : CalrivexTenant<TUser>
        where TRole : CalrivexSysRole<TUser>, new()
        where TUser : CalrivexSysUser<TUser>
    {
        private readonly IRepository<TTenant> _tenantRepository;
        private readonly IRepository<TUser, long> _userRepository;
        private readonly IPasswordHasher _passwordHasher;
        private readonly IUserManagementConfig _userManagementConfig;

        public CalrivexLogInManager(IRepository<TTenant> tenantRepository, IRepository<TUser, long> userRepository, IPasswordHasher passwordHasher, IUserManagementConfig userManagementConfig)
        {
            _tenantRepository = tenantRepository;
            _userRepository = userRepository;
            _passwordHasher = passwordHasher;
            _userManagementConfig = userManagementConfig;
            // Defaults: five consecutive wrong passwords lock a user for five minutes; both can be
            // set after construction.
            MaxFailedAccessAttemptsBeforeLockout = 5;
            DefaultAccountLockoutTimeSpan = TimeSpan.FromMinutes(5);
        }

        /// <summary>
        /// With lockout on, this many wrong passwords in a row lock the user.
        /// </summary>
        public int MaxFailedAccessAttemptsBeforeLockout { get; set; }

        public TimeSpan DefaultAccountLockoutTimeSpan { get; set; }

        /// <summary>
        /// A null or empty tenancyName logs in a host user.
        /// </summary>
        public virtual async Task<CalrivexLoginResult<TTenant, TUser>> LoginAsync(string userNameOrEmailAddress, string plainPassword, string tenancyName = null, bool shouldLockout = true)
        {
            TTenant tenant = null;
            // Null or empty skips the tenant lookup, so tenant stays null and the user is searched
            // among host users.
            if (!string.IsNullOrEmpty(tenancyName))
            {
                tenant = await _tenantRepository.FirstOrDefaultAsync(t => t.TenancyName == tenancyName);
                if (tenant == null)
                {
                    return new CalrivexLoginResult<TTenant, TUser>(CalrivexLoginResultType.InvalidTenancyName);
                }
                if (!tenant.IsActive)
                {
                    return new CalrivexLoginResult<TTenant, TUser>(CalrivexLoginResultType.TenantIsNotActive, tenant);
                }
            }

            // External sources run before the user lookup; a success skips the password check
            // below but not the lockout and active checks.
            var loggedInFromExternalSource = await TryLoginFromExternalAuthenticationSources(userNameOrEmailAddress, plainPassword, tenant);

            var user = await FindUserAsync(tenant?.Id, userNameOrEmailAddress);
            if (user == null)
            {
                return new CalrivexLoginResult<TTenant, TUser>(CalrivexLoginResultType.InvalidUserNameOrEmailAddress, tenant);
            }

            // A null LockoutEndDateUtc compares as false, meaning not locked. This check precedes
            // the password, so a locked user gets LockedOut even with the right password, and no
            // failure is counted.
            if (user.IsLockoutEnabled && user.LockoutEndDateUtc > DateTime.UtcNow)
            {
                return new CalrivexLoginResult<TTenant, TUser>(CalrivexLoginResultType.LockedOut, tenant, user);
            }

            if (!loggedInFromExternalSource)
            {
                if (_passwordHasher.VerifyHashedPassword(user.Password, plainPassword) == PasswordVerificationResult.Failed)
                {
                    // With shouldLockout false a wrong password is neither counted nor saved.
                    if (shouldLockout)
                    {
                        user.AccessFailedCount++;
                        // With the defaults, the fifth consecutive failure sets the end to now
                        // plus five minutes and resets the count to 0, giving five fresh attempts
                        // after expiry. With lockout off on the user the count just keeps growing.
                        if (user.IsLockoutEnabled && user.AccessFailedCount >= MaxFailedAccessAttemptsBeforeLockout)
                        {
                            user.LockoutEndDateUtc = DateTime.UtcNow.Add(DefaultAccountLockoutTimeSpan);
                            user.AccessFailedCount = 0;
                        }
                        await _userRepository.UpdateAsync(user);
                    }
                    return new CalrivexLoginResult<TTenant, TUser>(CalrivexLoginResultType.InvalidPassword, tenant, user);
                }

                // A correct password clears the count, so only consecutive failures lock; the row
                // is written only when the count changes.
                if (user.AccessFailedCount != 0)
                {
                    user.AccessFailedCount = 0;
                    await _userRepository.UpdateAsync(user);
                }
            }

            // Checked after the password, so a wrong password on an inactive user still returns
            // InvalidPassword and counts as a failure.
            if (!user.IsActive)
            {
                return new CalrivexLoginResult<TTenant, TUser>(CalrivexLoginResultType.UserIsNotActive, tenant, user);
            }

            return new CalrivexLoginResult<TTenant, TUser>(CalrivexLoginResultType.Success, tenant, user);
        }

        /// <summary>
        /// The first source that accepts the user wins. Its user is created and inserted when this
        /// system does not have it yet, and updated from the source otherwise.
        /// </summary>
        protected virtual async Task<bool> TryLoginFromExternalAuthenticationSources(string userNameOrEmailAddress, string plainPassword, TTenant tenant)
        {
            // Sources are tried in list order, each through a new Activator.CreateInstance object,
            // so a source type needs a public parameterless constructor. Types not implementing
            // the interface for these tenant and user types are skipped.
            foreach (var sourceType in _userManagementConfig.ExternalAuthenticationSources)
            {
                if (!typeof(IExternalAuthenticationSource<TTenant, TUser>).IsAssignableFrom(sourceType))
                {
                    continue;
                }

                var source = (IExternalAuthenticationSource<TTenant, TUser>)Activator.CreateInstance(sourceType);
                if (!await source.TryAuthenticateAsync(userNameOrEmailAddress, plainPassword, tenant))
                {
                    continue;
                }

                var user = await FindUserAsync(tenant?.Id, userNameOrEmailAddress);
                if (user == null)
                {
                    user = await source.CreateUserAsync(userNameOrEmailAddress, tenant);
                    // Set after the source builds the user, so the new row belongs to this login's
                    // tenant, or is a host user when tenant is null.
                    user.TenantId = tenant?.Id;
                    await _userRepository.InsertAsync(user);
                }
                else
                {
                    await source.UpdateUserAsync(user, tenant);
                    await _userRepository.UpdateAsync(user);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Matches within exactly this tenant on user name or email address; a null tenantId
        /// matches only host users.
        /// </summary>
        private Task<TUser> FindUserAsync(int? tenantId, string userNameOrEmailAddress)
        {
            return _userRepository.FirstOrDefaultAsync(u => u.TenantId == tenantId &&
                (u.UserName == userNameOrEmailAddress || u.EmailAddress == userNameOrEmailAddress));
        }
    }
}
