/*
 * Unit tests for runtime pieces of the library: a session built from claims, named caches over an
 * in-memory cache manager, a temporary file store whose expiry follows a clock the test can
 * replace, anti-forgery checks for MVC and Web API requests, audit-log creation, and a Windsor
 * typed factory that picks components by IoC name. Each test builds its own objects directly, with
 * no shared fixture or container, so tests share no state. The private request and context fakes
 * override only cookies, headers and form values.
 */
using System;
using System.Collections.Specialized;
using System.Net.Http;
using System.Security.Claims;
using System.Web;
using System.Web.Helpers;
using Abp.Auditing;
using Abp.Runtime.Caching;
using Abp.Runtime.Remoting;
using Abp.Runtime.Session;
using Abp.Web.Security.AntiForgery;
using Castle.Facilities.TypedFactory;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using EldaRo.AntiForgery;
using EldaRo.Authorization.Base.Roles;
using EldaRo.Authorization.Base.SystemInfo;
using EldaRo.Authorization.Base.Users;
using EldaRo.IocNamed;
using EldaRo.Runtime.Caching;
using EldaRo.Runtime.Session;
using EldaRo.Storage;
using Xunit;

namespace EldaRo.Tests
{
    /// <summary>
    /// Has two implementations registered under different names, so the factory test can tell which
    /// one was resolved from what Greet returns.
    /// </summary>
    public interface IGreeter
    {
        string Greet();
    }

    /// <summary>
    /// Named explicitly, so the factory test resolves it by passing "hello" to Create.
    /// </summary>
    [IocNamed("hello")]
    public class HelloGreeter : IGreeter
    {
        public string Greet() => "hello";
    }

    /// <summary>
    /// Asks for the full type name as its IoC name, which the factory test passes through
    /// typeof(ByeGreeter).FullName.
    /// </summary>
    [IocNamed(useFullName: true)]
    public class ByeGreeter : IGreeter
    {
        public string Greet() => "bye";
    }

    /// <summary>
    /// Windsor generates the implementation of this interface through AsFactory, and the registered
    /// selector turns the name argument into the component to resolve.
    /// </summary>
    public interface IGreeterFactory
    {
        IGreeter Create(string name);
    }

    public class RuntimeTests
    {
        /// <summary>
        /// Lets a session be built from a principal made by hand rather than from a running
        /// request.
        /// </summary>
        private class PrincipalAccessor : IPrincipalAccessor
        {
            public ClaimsPrincipal Principal { get; set; }
        }

        private class Request : HttpRequestBase
        {
            /// <summary>
            /// Each collection is created once per request instance, so values a test adds are
            /// still there on later reads of the same request.
            /// </summary>
            public override HttpCookieCollection Cookies { get; } = new HttpCookieCollection();
            public override NameValueCollection Headers { get; } = new NameValueCollection();
            public override NameValueCollection Form { get; } = new NameValueCollection();
        }

        private class Context : HttpContextBase
        {
            /// <summary>
            /// Holding one request means Request returns the same object each time, so cookies
            /// added through context.Request are seen by the next check.
            /// </summary>
            private readonly Request _request = new Request();
            public override HttpRequestBase Request => _request;
        }

        /// <summary>
        /// Builds a session whose principal carries only the given claims; with no claims it stands
        /// for an identity that has none of the fields set. The ambient scope provider keeps its
        /// data in async-local storage.
        /// </summary>
        private static CalrivexSession Session(params Claim[] claims)
        {
            var accessor = new PrincipalAccessor { Principal = new ClaimsPrincipal(new ClaimsIdentity(claims, "test")) };
            return new CalrivexSession(accessor, null, null, new DataContextAmbientScopeProvider<SessionOverride>(new AsyncLocalAmbientDataContext()));
        }

        [Fact]
        public void The_session_reads_its_fields_from_claims()
        {
            var session = Session(
                new Claim(AbpClaimTypes.UserId, "7"), new Claim(AbpClaimTypes.TenantId, "2"),
                new Claim(CalrivexClaimTypes.UserName, "ann"), new Claim(CalrivexClaimTypes.RealName, "Ann Lee"),
                new Claim(CalrivexClaimTypes.EmailAddress, "ann@acme.example"), new Claim(CalrivexClaimTypes.UserType, "12"),
                new Claim(CalrivexClaimTypes.AccountType, "abc"), new Claim(CalrivexClaimTypes.UserRoles, "admin||user|"),
                new Claim(CalrivexClaimTypes.UserRoleIds, "1|2"), new Claim(CalrivexClaimTypes.RememberMe, "true"),
                new Claim(CalrivexClaimTypes.ExpireTime, "2027-01-02T03:04:05+00:00"));

            // PhoneNumber has no claim, so it joins as an empty segment, which gives the trailing
            // bar.
            Assert.Equal("ann|Ann Lee|ann@acme.example|", string.Join("|", session.UserName, session.RealName, session.EmailAddress, session.PhoneNumber));
            Assert.Equal(12, session.UserType);
            // The AccountType claim holds the non-numeric "abc", and the session reports null
            // rather than throwing.
            Assert.Null(session.AccountType);
            // The roles claim "admin||user|" is split on the bar with empty entries dropped, which
            // leaves two roles.
            Assert.Equal(new[] { "admin", "user" }, session.UserRoles);
            Assert.Equal(new[] { "1", "2" }, session.UserRoleIds);
            Assert.Equal("ann", session.GetUserName());
            Assert.Equal(12, session.GetUserType());
            Assert.True(session.GetRememberMe());
            Assert.Equal(new DateTimeOffset(2027, 1, 2, 3, 4, 5, TimeSpan.Zero), session.GetExpireTime());
            // Without an expire-time claim the getter returns null.
            Assert.Null(Session().GetExpireTime());
            Assert.Equal(new[] { "1", "2" }, session.GetUserRoleIdList());
            Assert.Equal(new[] { "admin", "user" }, session.GetUserRoles());
            Assert.Equal(new[] { "admin", "user" }, session.GetUserRoleList());
            // IsUser compares both Id and TenantId: the claimed tenant 2 matches, but a null
            // tenant does not.
            Assert.True(session.IsUser(new AppUser { Id = 7, TenantId = 2 }));
            Assert.False(session.IsUser(new AppUser { Id = 7, TenantId = null }));
            Assert.Throws<ArgumentNullException>(() => session.IsUser(null));

            // A session with no claims gives an empty string and an empty list, while the null
            // session gives null for the same members.
            Assert.Equal("", Session().UserName);
            Assert.Empty(Session().UserRoles);
            Assert.Null(NullCalrivexSession.Instance.UserName);
            Assert.Null(NullCalrivexSession.Instance.UserRoles);
            Assert.Null(NullCalrivexSession.Instance.UserId);
        }

        [Fact]
        public void Permission_caches_share_entries_by_cache_name()
        {
            // Every typed cache wraps this one in-memory manager, so asking for a cache by the
            // same name twice reaches the same entries.
            var manager = new CalrivexCacheManager(new InMemoryCacheManager());
            var item = new UserPermissionCacheItem(7) { GrantedPermissions = { "Menu@1" } };

            manager.Cache.GetUserPermissionCache().Set("7", item);
            manager.Cache.GetRolePermissionCache().Set("3", new RolePermissionCacheItem(3));
            manager.Cache.GetCache<string>("Names").Set("k", "v");

            Assert.Same(item, manager.Cache.GetUserPermissionCache().Get("7", k => null));
            Assert.Equal(3, manager.Cache.GetRolePermissionCache().Get("3", k => null).RoleId);
            // The role cache has no entry "7" even though the user cache does, so the two caches
            // are kept apart by name; on a miss Get returns the factory's result, here null.
            Assert.Null(manager.Cache.GetRolePermissionCache().Get("7", k => null));
            Assert.Equal("v", manager.Cache.GetCache<string>("Names").Get("k", k => "miss"));
            // A different cache name sees none of the entries, so the factory value "miss" comes
            // back.
            Assert.Equal("miss", manager.Cache.GetCache<string>("Other").Get("k", k => "miss"));
        }

        [Fact]
        public void Temporary_files_are_kept_for_their_minutes()
        {
            var now = new DateTime(2026, 1, 1, 8, 0, 0);
            // Now is replaced with a closure over the local now, so moving now forward ages every
            // entry without waiting.
            var cache = new InMemoryCacheManager { Now = () => now };
            var files = new TempFileCacheManager(cache);

            // With no minutes argument the file must be gone after 1529 minutes, while "long" is
            // given 1530 minutes.
            files.SetFile("short", new byte[] { 1 });
            files.SetFile("long", new byte[] { 2, 3 }, 1530);
            Assert.Equal(new byte[] { 2, 3 }, files.GetFile("long"));
            Assert.Null(files.GetFile("unknown"));

            // At 1529 minutes past the start, "short" has expired and "long" (1530) is still kept.
            now = now.AddMinutes(1529);
            Assert.Null(files.GetFile("short"));
            Assert.Equal(new byte[] { 2, 3 }, files.GetFile("long"));
            // now is now 1529 + 1531 = 3060 minutes past the start, well beyond 1530, so "long" is
            // gone.
            now = now.AddMinutes(1531);
            Assert.Null(files.GetFile("long"));
        }

        [Fact]
        public void Mvc_requests_are_valid_when_cookie_and_token_agree()
        {
            var manager = new AbpAntiForgeryManager(new AbpAntiForgeryConfiguration());
            var context = new Context();

            // A request with no cookies passes; once the authorization cookie marks it as signed
            // in, it needs a matching token.
            Assert.True(manager.IsValid_Calrivex(context));
            context.Request.Cookies.Add(new HttpCookie(manager.Configuration.AuthorizationCookieName, "signed-in"));
            Assert.False(manager.IsValid_Calrivex(context));

            // The token cookie alone is not enough; the form field must carry the same value.
            context.Request.Cookies.Add(new HttpCookie(AntiForgeryConfig.CookieName, "token-1"));
            Assert.False(manager.IsValid_Calrivex(context));
            context.Request.Form["__RequestVerificationToken"] = "token-1";
            Assert.True(manager.IsValid_Calrivex(context));
            // The header is checked against the cookie token even when the form field matches: "x,
            // token-2" fails, while "x, token-1", with the token after the comma, passes.
            context.Request.Headers[manager.Configuration.TokenHeaderName] = "x, token-2";
            Assert.False(manager.IsValid_Calrivex(context));
            context.Request.Headers[manager.Configuration.TokenHeaderName] = "x, token-1";
            Assert.True(manager.IsValid_Calrivex(context));
        }

        [Fact]
        public void Web_api_requests_are_valid_when_cookie_and_header_agree()
        {
            var manager = new AbpAntiForgeryManager(new AbpAntiForgeryConfiguration());
            var headers = new HttpRequestMessage().Headers;

            // Headers with no cookie pass; an XSRF-TOKEN cookie then requires an X-XSRF-TOKEN
            // header with the same value.
            Assert.True(manager.IsValid_Calrivex(headers));
            headers.Add("Cookie", "XSRF-TOKEN=token-1");
            Assert.False(manager.IsValid_Calrivex(headers));
            headers.Add("X-XSRF-TOKEN", "token-2");
            Assert.False(manager.IsValid_Calrivex(headers));
            // Remove comes before Add because HttpHeaders.Add appends to a header's existing
            // values instead of replacing them.
            headers.Remove("X-XSRF-TOKEN");
            headers.Add("X-XSRF-TOKEN", "token-1");
            Assert.True(manager.IsValid_Calrivex(headers));

            var signedIn = new HttpRequestMessage().Headers;
            signedIn.Add("Cookie", ".AspNet.ApplicationCookie=abc");
            // A fresh header set carrying only the application cookie fails, so that cookie on its
            // own counts as signed in and needs a token.
            Assert.False(manager.IsValid_Calrivex(signedIn));
        }

        [Fact]
        public void Audit_logs_copy_the_audit_info_and_cut_long_texts()
        {
            var info = new AuditInfo
            {
                UserId = 7, ServiceName = "Orders", MethodName = "Create", Parameters = new string('p', 2000),
                ExecutionTime = new DateTime(2026, 1, 1), ExecutionDuration = 12, ClientIpAddress = "127.0.0.1",
                Exception = new InvalidOperationException("broken")
            };

            // CreateFromAuditInfo copies fields from the info and takes the user name as a
            // separate argument.
            var log = new SysLog().CreateFromAuditInfo(info, "ann");

            // An info with no TenantId gives tenant 1, while a tenant of 5 set later is copied as
            // is.
            Assert.Equal(1, log.TenantId);
            Assert.Equal("ann|Orders|Create|12|127.0.0.1", string.Join("|", log.UserName, log.ServiceName, log.MethodName, log.ExecutionDuration, log.ClientIpAddress));
            // The 2000-character parameters are cut to MaxParametersLength, and the ending
            // ellipsis counts within that length.
            Assert.Equal(SysLog.MaxParametersLength, log.Parameters.Length);
            Assert.EndsWith("...", log.Parameters);
            // The exception is stored as text that includes its message.
            Assert.Contains("broken", log.Exception);
            Assert.Null(log.BrowserInfo);
            info.TenantId = 5;
            Assert.Equal(5, new SysLog().CreateFromAuditInfo(info, "ann").TenantId);
        }

        [Fact]
        public void A_typed_factory_resolves_components_by_their_ioc_name()
        {
            using (var container = new WindsorContainer())
            {
                // The facility must be added before a component is registered with AsFactory.
                container.AddFacility<TypedFactoryFacility>();
                // The selector is itself registered so the factory can resolve it, and each
                // greeter is named by calling GetIocNamed on its own type.
                container.Register(
                    Component.For<IocNamedTypeFactoryComponentSelector>(),
                    Component.For<IGreeter>().ImplementedBy<HelloGreeter>().Named(typeof(HelloGreeter).GetIocNamed()),
                    Component.For<IGreeter>().ImplementedBy<ByeGreeter>().Named(typeof(ByeGreeter).GetIocNamed()),
                    Component.For<IGreeterFactory>().AsFactory(f => f.SelectedWith<IocNamedTypeFactoryComponentSelector>()));
                var factory = container.Resolve<IGreeterFactory>();

                // The name given to Create picks the component: "hello" for the explicit name, the
                // full type name for useFullName.
                Assert.Equal("hello", factory.Create("hello").Greet());
                Assert.Equal("bye", factory.Create(typeof(ByeGreeter).FullName).Greet());
                // A type without the attribute is named by its short type name.
                Assert.Equal("IGreeter", typeof(IGreeter).GetIocNamed());
            }
        }
    }
}
