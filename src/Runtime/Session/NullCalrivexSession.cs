/*
 * Supplies a session with no signed-in user and no tenant for places that need an ICalrivexSession
 * when none exists. The shared Instance lets callers reuse one object instead of constructing a
 * new one each time.
 */
using Abp.MultiTenancy;
using Abp.Runtime.Session;
using System.Collections.Generic;
using System.Security.Claims;

namespace EldaRo.Runtime.Session
{
    /// <summary>
    /// A session that reports no user. Every value is null, including both role lists, whereas
    /// CalrivexSession returns empty strings and empty lists.
    /// </summary>
    public sealed class NullCalrivexSession : AbpSessionBase, ICalrivexSession
    {
        /// <summary>
        /// Passes null as the first base argument and a fresh async-local ambient scope provider,
        /// so session overrides on this object use their own scope.
        /// </summary>
        public NullCalrivexSession()
            : base(null, new Abp.Runtime.Remoting.DataContextAmbientScopeProvider<SessionOverride>(new Abp.Runtime.Remoting.AsyncLocalAmbientDataContext()))
        {

        }

        public static NullCalrivexSession Instance { get; } = new NullCalrivexSession();

        public string UserName => null;

        public string PhoneNumber => null;

        public string RealName => null;

        public string EmailAddress => null;

        public string AccountNo => null;

        public string AvatarImagePath => null;

        public int? UserType => null;

        public int? AccountType => null;

        public List<string> UserRoles => null;

        public List<string> UserRoleIds => null;

        public Claim GetClaim(string type)
        {
            return null;
        }
        public override long? UserId => null;

        public override int? TenantId => null;

        /// <summary>
        /// The side is Tenant even though TenantId is null.
        /// </summary>
        public override MultiTenancySides MultiTenancySide => MultiTenancySides.Tenant;

        public override long? ImpersonatorUserId => null;

        public override int? ImpersonatorTenantId => null;
    }
}
