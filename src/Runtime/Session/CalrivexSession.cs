/*
 * Reads the signed-in user's fields from claims on the current principal. Every read goes through
 * GetClaim, which takes the first claim of a type, or null when there is no principal or no such
 * claim. Text values fall back to "", integer properties to null, and '|' lists to an empty list;
 * the extension methods repeat these reads on the interface, with some differing edge cases.
 */
using Abp.Runtime.Session;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;

namespace EldaRo.Runtime.Session
{
    /// <summary>
    /// Adds claim-backed user fields on top of ClaimsAbpSession; the base class supplies tenant and
    /// user ids.
    /// </summary>
    public class CalrivexSession : ClaimsAbpSession, ICalrivexSession
    {
        public CalrivexSession(IPrincipalAccessor principalAccessor, Abp.Configuration.Startup.IMultiTenancyConfig multiTenancy, Abp.MultiTenancy.ITenantResolver tenantResolver, Abp.Runtime.IAmbientScopeProvider<SessionOverride> sessionOverrideScopeProvider) : base(principalAccessor, multiTenancy, tenantResolver, sessionOverrideScopeProvider)
        {
        }
        /// <summary>
        /// Each text property returns "" rather than null when the claim or principal is missing.
        /// </summary>
        public string UserName => GetClaim(CalrivexClaimTypes.UserName)?.Value ?? "";

        public string PhoneNumber => GetClaim(CalrivexClaimTypes.PhoneNumber)?.Value ?? "";

        public string RealName => GetClaim(CalrivexClaimTypes.RealName)?.Value ?? "";

        public string EmailAddress => GetClaim(CalrivexClaimTypes.EmailAddress)?.Value ?? "";

        public string AvatarImagePath => GetClaim(CalrivexClaimTypes.AvatarImagePath)?.Value ?? "";

        /// <summary>
        /// 營業人統一編號或自然人身分證字號
        /// </summary>
        public string AccountNo => GetClaim(CalrivexClaimTypes.AccountNo)?.Value ?? "";

        /// <summary>
        /// 平台使用者類型 UserType
        /// </summary>
        public int? UserType
        {
            get
            {
                var claim = GetClaim(CalrivexClaimTypes.UserType);
                // Null for a missing, empty or non-integer claim: "3" gives 3, "abc" gives null.
                if (string.IsNullOrEmpty(claim?.Value) || !int.TryParse(claim.Value, out var s))
                {
                    return null;
                }
                return s;
            }
        }

        /// <summary>
        /// 平台使用者帳戶類型 AccountType
        /// </summary>
        public int? AccountType
        {
            get
            {
                var claim = GetClaim(CalrivexClaimTypes.AccountType);
                if (string.IsNullOrEmpty(claim?.Value) || !int.TryParse(claim.Value, out var s))
                {
                    return null;
                }
                return s;
            }
        }

        public List<string> UserRoles
        {
            get
            {
                var claim = GetClaim(CalrivexClaimTypes.UserRoles);
                if (string.IsNullOrEmpty(claim?.Value))
                {
                    return new List<string>();
                }
                // Empty segments are dropped: "Admin||User" gives two entries, Admin and User.
                return claim.Value.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }
        }

        public List<string> UserRoleIds
        {
            get
            {
                var claim = GetClaim(CalrivexClaimTypes.UserRoleIds);
                if (string.IsNullOrEmpty(claim?.Value))
                {
                    return new List<string>();
                }
                return claim.Value.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }
        }

        public Claim GetClaim(string type)
        {
            var claims = PrincipalAccessor.Principal;
            if (claims == null)
                return null;

            // When several claims share a type, only the first is read.
            return claims.Claims.FirstOrDefault(c => c.Type == type);
        }
    }

    /// <summary>
    /// Same claim reads, taken through the interface's GetClaim.
    /// </summary>
    public static class CalrivexSessionExtensions
    {
        public static string GetUserName(this ICalrivexSession session)
        {
            return GetClaimValue(session, CalrivexClaimTypes.UserName);
        }
        public static string GetRealName(this ICalrivexSession session)
        {
            return GetClaimValue(session, CalrivexClaimTypes.RealName);
        }
        /// <summary>
        /// Returns the roles claim as stored, unsplit: "Admin|User" stays one string.
        /// </summary>
        public static string GetUserSingleRole(this ICalrivexSession session)
        {
            return GetClaimValue(session, CalrivexClaimTypes.UserRoles);
        }
        /// <summary>
        /// Unlike GetUserRoleList, returns null rather than an empty collection when the claim is
        /// missing.
        /// </summary>
        public static string[] GetUserRoles(this ICalrivexSession session)
        {
            return session.GetClaim(CalrivexClaimTypes.UserRoles)?.Value.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
        }
        public static IEnumerable<string> GetUserRoleList(this ICalrivexSession session)
        {
            return session.GetClaim(CalrivexClaimTypes.UserRoles)?.Value?.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList()
                ?? new List<string>();
        }
        public static IEnumerable<string> GetUserRoleIdList(this ICalrivexSession session)
        {
            return session.GetClaim(CalrivexClaimTypes.UserRoleIds)?.Value?.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList()
                ?? new List<string>();
        }
        /// <summary>
        /// Unlike the UserType property, text that is not an integer throws a FormatException from
        /// Convert.ChangeType instead of giving null.
        /// </summary>
        public static int? GetUserType(this ICalrivexSession session)
        {
            return GetClaimValue<int>(session, CalrivexClaimTypes.UserType);
        }
        public static string GetEmailAddress(this ICalrivexSession session)
        {
            return GetClaimValue(session, CalrivexClaimTypes.EmailAddress);
        }
        /// <summary>
        /// Convert.ChangeType accepts "True" or "false" in any case; text such as "1" throws.
        /// </summary>
        public static bool? GetRememberMe(this ICalrivexSession session)
        {
            return GetClaimValue<bool>(session, CalrivexClaimTypes.RememberMe);
        }
        public static DateTimeOffset? GetExpireTime(this ICalrivexSession session)
        {
            // Convert.ChangeType cannot make a DateTimeOffset, so the claim's text is parsed.
            var value = GetClaimValue(session, CalrivexClaimTypes.ExpireTime);
            // A missing claim arrives as "" and gives null; other text is parsed with the
            // invariant culture and throws if it is not a date.
            return value == "" ? null : DateTimeOffset.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 取得 Claim的值，介面不直接支援泛型方法，故拆分。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="session"></param>
        /// <param name="claimTypes"></param>
        /// <returns></returns>
        public static T? GetClaimValue<T>(this ICalrivexSession session, string claimTypes) where T : struct
        {
            var claim = session.GetClaim(claimTypes);
            // Missing or empty text gives null before any conversion is tried.
            if (string.IsNullOrEmpty(claim?.Value))
            {
                return null;
            }
            return (T)Convert.ChangeType(claim.Value, typeof(T));
        }

        public static string GetClaimValue(this ICalrivexSession session, string claimTypes)
        {
            return session.GetClaim(claimTypes)?.Value ?? "";
        }

        public static bool IsUser(this ICalrivexSession session, Authorization.Base.Users.UserBase user)
        {
            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            // True only when tenant ids are equal (both null for a host user) and the session has
            // a user id equal to the user's Id.
            return
                session.TenantId == user.TenantId &&
                session.UserId.HasValue &&
                session.UserId.Value == user.Id;
        }
    }
}
