/*
 * Claim type names that the session class and its extensions look up. The first three reuse
 * standard ClaimTypes names and the rest are plain strings, so whatever issues the claims must use
 * these same strings.
 */
using System.Security.Claims;

namespace EldaRo.Runtime.Session
{
    /// <summary>
    /// Claim types of the user fields that CalrivexSession reads.
    /// </summary>
    public static class CalrivexClaimTypes
    {
        public const string UserName = ClaimTypes.Name;
        public const string EmailAddress = ClaimTypes.Email;
        public const string PhoneNumber = ClaimTypes.MobilePhone;
        public const string RealName = "Calrivex.RealName";
        public const string AvatarImagePath = "Calrivex.AvatarImagePath";
        public const string AccountNo = "Calrivex.AccountNo";
        public const string UserType = "Calrivex.UserType";
        public const string AccountType = "Calrivex.AccountType";
        /// <summary>
        /// Each of these two holds several values joined by '|' in one claim.
        /// </summary>
        public const string UserRoles = "Calrivex.UserRoles";
        public const string UserRoleIds = "Calrivex.UserRoleIds";
        public const string RememberMe = "Calrivex.RememberMe";
        public const string ExpireTime = "Calrivex.ExpireTime";
    }
}
