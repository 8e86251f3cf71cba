// Stand-in for ASP.NET Boilerplate's session and multi-tenancy types (Abp.Runtime.Session,
// Abp.MultiTenancy, Abp.Configuration.Startup, Abp.Runtime, Abp.Runtime.Remoting), which NuGet
// does not serve here. Only the members this project calls; the claims session reads the user and
// tenant ids from the principal's claims.
using System.Linq;
using System.Security.Claims;
using System.Threading;
using Abp.Configuration.Startup;
using Abp.MultiTenancy;

namespace Abp.Configuration.Startup
{
    public interface IMultiTenancyConfig
    {
    }
}

namespace Abp.MultiTenancy
{
    public enum MultiTenancySides
    {
        Tenant = 1,
        Host = 2
    }

    /// <summary>Finds the tenant of a request that carries no signed-in user.</summary>
    public interface ITenantResolver
    {
        int? ResolveTenantId();
    }
}

namespace Abp.Runtime
{
    public interface IAmbientScopeProvider<T>
    {
    }
}

namespace Abp.Runtime.Remoting
{
    public interface IAmbientDataContext
    {
    }

    public class AsyncLocalAmbientDataContext : IAmbientDataContext
    {
    }

    public class DataContextAmbientScopeProvider<T> : IAmbientScopeProvider<T>
    {
        public DataContextAmbientScopeProvider(IAmbientDataContext dataContext)
        {
        }
    }
}

namespace Abp.Runtime.Session
{
    public interface IAbpSession
    {
        long? UserId { get; }
        int? TenantId { get; }
        MultiTenancySides MultiTenancySide { get; }
        long? ImpersonatorUserId { get; }
        int? ImpersonatorTenantId { get; }
    }

    public class SessionOverride
    {
    }

    public abstract class AbpSessionBase : IAbpSession
    {
        protected AbpSessionBase(IMultiTenancyConfig multiTenancy, Abp.Runtime.IAmbientScopeProvider<SessionOverride> sessionOverrideScopeProvider)
        {
        }

        public abstract long? UserId { get; }
        public abstract int? TenantId { get; }
        public abstract MultiTenancySides MultiTenancySide { get; }
        public abstract long? ImpersonatorUserId { get; }
        public abstract int? ImpersonatorTenantId { get; }
    }

    public interface IPrincipalAccessor
    {
        ClaimsPrincipal Principal { get; }
    }

    /// <summary>Gives the current thread's principal.</summary>
    public class DefaultPrincipalAccessor : IPrincipalAccessor
    {
        public ClaimsPrincipal Principal => Thread.CurrentPrincipal as ClaimsPrincipal;
    }

    /// <summary>Claim types the claims session reads its ids from.</summary>
    public static class AbpClaimTypes
    {
        public const string UserId = ClaimTypes.NameIdentifier;
        public const string TenantId = "TenantId";
        public const string ImpersonatorUserId = "ImpersonatorUserId";
        public const string ImpersonatorTenantId = "ImpersonatorTenantId";
    }

    /// <summary>
    /// Reads the ids from the principal's claims. Without a tenant claim and without a user, the
    /// tenant comes from the tenant resolver.
    /// </summary>
    public class ClaimsAbpSession : AbpSessionBase
    {
        public ClaimsAbpSession(IPrincipalAccessor principalAccessor, IMultiTenancyConfig multiTenancy, ITenantResolver tenantResolver, Abp.Runtime.IAmbientScopeProvider<SessionOverride> sessionOverrideScopeProvider)
            : base(multiTenancy, sessionOverrideScopeProvider)
        {
            PrincipalAccessor = principalAccessor;
            TenantResolver = tenantResolver;
        }

        protected IPrincipalAccessor PrincipalAccessor { get; }
        protected ITenantResolver TenantResolver { get; }

        public override long? UserId => ReadLong(AbpClaimTypes.UserId);

        public override int? TenantId
        {
            get
            {
                var tenantId = (int?)ReadLong(AbpClaimTypes.TenantId);
                if (tenantId == null && UserId == null)
                {
                    tenantId = TenantResolver?.ResolveTenantId();
                }
                return tenantId;
            }
        }

        public override MultiTenancySides MultiTenancySide => TenantId.HasValue ? MultiTenancySides.Tenant : MultiTenancySides.Host;

        public override long? ImpersonatorUserId => ReadLong(AbpClaimTypes.ImpersonatorUserId);

        public override int? ImpersonatorTenantId => (int?)ReadLong(AbpClaimTypes.ImpersonatorTenantId);

        private long? ReadLong(string claimType)
        {
            var value = PrincipalAccessor.Principal?.Claims.FirstOrDefault(c => c.Type == claimType)?.Value;
            return long.TryParse(value, out var result) ? result : (long?)null;
        }
    }
}
