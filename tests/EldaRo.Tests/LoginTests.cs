/*
 * Tests CalrivexLogInManager over in-memory repositories. It covers tenant lookup by tenancy name,
 * user lookup by name or email, the password check, the tenant and user active flags, counting
 * failures toward lockout, and creating or updating users through an external authentication
 * source. The App types close the generic base classes, and DirectorySource is the external
 * source. The constructor builds fresh repositories and a fresh manager for each test.
 */
using System;
using System.Threading.Tasks;
using Abp.Domain.Repositories;
using EldaRo.Authorization.Base.Users;
using EldaRo.Authorization.Roles;
using EldaRo.Authorization.Users;
using EldaRo.MultiTenancy;
using EldaRo.Zero.Configuration;
using Microsoft.AspNet.Identity;
using Xunit;

namespace EldaRo.Tests
{
    /// <summary>
    /// Empty subclasses that supply concrete types for the generic parameters.
    /// </summary>
    public class AppUser : CalrivexSysUser<AppUser>
    {
    }

    public class AppTenant : CalrivexTenant<AppUser>
    {
    }

    public class AppRole : CalrivexSysRole<AppUser>
    {
    }

    /// <summary>
    /// Accepts "dir-user" with "dir-pass" and counts how often it updated a user.
    /// </summary>
    public class DirectorySource : IExternalAuthenticationSource<AppTenant, AppUser>
    {
        public string Name => "Directory";

        public Task<bool> TryAuthenticateAsync(string userNameOrEmailAddress, string plainPassword, AppTenant tenant)
        {
            return Task.FromResult(userNameOrEmailAddress == "dir-user" && plainPassword == "dir-pass");
        }

        public Task<AppUser> CreateUserAsync(string userNameOrEmailAddress, AppTenant tenant)
        {
            // Returns a new user that has not been stored. The external-login test expects the
            // manager to save it with the tenant's id.
            return Task.FromResult(new AppUser { UserName = userNameOrEmailAddress, EmailAddress = "dir@example.com" });
        }

        public Task UpdateUserAsync(AppUser user, AppTenant tenant)
        {
            // Changes the email so the second external login can be seen in the stored user.
            user.EmailAddress = "updated@example.com";
            return Task.CompletedTask;
        }
    }

    public class LoginTests
    {
        /// <summary>
        /// Kept as a field so tests can read back the users the manager stored.
        /// </summary>
        private readonly InMemoryRepository<AppUser, long> _users = new InMemoryRepository<AppUser, long>();
        private readonly CalrivexLogInManager<AppTenant, AppRole, AppUser> _manager;
        private readonly AppUser _ann;

        public LoginTests()
        {
            var tenants = new InMemoryRepository<AppTenant>();
            var hasher = new PasswordHasher();
            tenants.InsertAsync(new AppTenant { TenancyName = "acme", Name = "Acme" }).Wait();
            tenants.InsertAsync(new AppTenant { TenancyName = "closed", Name = "Closed", IsActive = false }).Wait();
            // The users carry TenantId 1, which the tests take to be the id of "acme", the first
            // tenant inserted.
            _ann = new AppUser { TenantId = 1, UserName = "ann", EmailAddress = "ann@acme.example", Password = hasher.HashPassword("secret") };
            _users.InsertAsync(_ann).Wait();
            _users.InsertAsync(new AppUser { TenantId = 1, UserName = "bob", Password = hasher.HashPassword("secret"), IsActive = false }).Wait();
            var config = new UserManagementConfig();
            // A type that is not an authentication source sits in the list ahead of
            // DirectorySource. External login is still expected to reach DirectorySource.
            config.ExternalAuthenticationSources.Add(typeof(string));
            config.ExternalAuthenticationSources.Add(typeof(DirectorySource));
            // Three counted failures lock the user out.
            _manager = new CalrivexLogInManager<AppTenant, AppRole, AppUser>(tenants, _users, hasher, config) { MaxFailedAccessAttemptsBeforeLockout = 3 };
        }

        /// <summary>
        /// Blocks on the task and returns only the result type, for short assertions.
        /// </summary>
        private CalrivexLoginResultType Login(string name, string password, string tenancyName = "acme", bool shouldLockout = true)
        {
            return _manager.Login(name, password, tenancyName, shouldLockout).Result;
        }

        [Fact]
        public void Login_succeeds_by_user_name_and_by_email()
        {
            var result = _manager.Login("ann", "secret", "acme");

            Assert.Equal(CalrivexLoginResultType.Success, result.Result);
            Assert.Same(_ann, result.User);
            Assert.Equal("Acme", result.Tenant.Name);
            Assert.Equal(CalrivexLoginResultType.Success, Login("ann@acme.example", "secret"));
        }

        [Fact]
        public void Login_refuses_wrong_users_passwords_and_tenants()
        {
            Assert.Equal(CalrivexLoginResultType.InvalidPassword, Login("ann", "wrong"));
            Assert.Equal(CalrivexLoginResultType.InvalidUserNameOrEmailAddress, Login("nobody", "secret"));
            // With no tenancy name, the tenant user ann is not found, so the result is an unknown
            // user rather than a tenant error.
            Assert.Equal(CalrivexLoginResultType.InvalidUserNameOrEmailAddress, Login("ann", "secret", null));
            Assert.Equal(CalrivexLoginResultType.InvalidTenancyName, Login("ann", "secret", "nosuch"));
            Assert.Equal(CalrivexLoginResultType.TenantIsNotActive, Login("ann", "secret", "closed"));
            Assert.Equal(CalrivexLoginResultType.UserIsNotActive, Login("bob", "secret"));
        }

        [Fact]
        public void Failed_passwords_lock_the_user_out_only_with_lockout()
        {
            // With lockout off, failures are not counted at all.
            Login("ann", "wrong", shouldLockout: false);
            Login("ann", "wrong", shouldLockout: false);
            Login("ann", "wrong", shouldLockout: false);
            Assert.Equal(0, _ann.AccessFailedCount);

            // Two failures stay below the limit, and the successful login after them resets the
            // count to zero.
            Login("ann", "wrong");
            Login("ann", "wrong");
            Assert.Equal(CalrivexLoginResultType.Success, Login("ann", "secret"));
            Assert.Equal(0, _ann.AccessFailedCount);

            // The third consecutive failure reaches the limit of 3 and sets a lockout end in the
            // future. After that, even the right password gives LockedOut.
            Login("ann", "wrong");
            Login("ann", "wrong");
            Login("ann", "wrong");
            Assert.True(_ann.LockoutEndDateUtc > DateTime.UtcNow);
            Assert.Equal(CalrivexLoginResultType.LockedOut, Login("ann", "secret"));
        }

        [Fact]
        public async Task An_external_source_creates_its_user_then_updates_it()
        {
            // The first successful external login creates and stores the user under tenant 1.
            var first = _manager.Login("dir-user", "dir-pass", "acme");

            Assert.Equal(CalrivexLoginResultType.Success, first.Result);
            Assert.Equal(1, first.User.TenantId);
            Assert.Equal("dir@example.com", (await _users.FirstOrDefaultAsync(u => u.UserName == "dir-user")).EmailAddress);

            // The second login finds the stored user and runs UpdateUserAsync on it.
            Assert.Equal(CalrivexLoginResultType.Success, Login("dir-user", "dir-pass"));
            Assert.Equal("updated@example.com", (await _users.FirstOrDefaultAsync(u => u.UserName == "dir-user")).EmailAddress);
            // The source refuses "other", and the result is InvalidPassword.
            Assert.Equal(CalrivexLoginResultType.InvalidPassword, Login("dir-user", "other"));
        }
    }
}
