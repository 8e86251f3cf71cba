/*
 * Extends the ABP session with user profile details, role lists and a claim lookup, so callers
 * read the current user's name, contact and account data and roles from one session object.
 */
using System.Collections.Generic;
using System.Security.Claims;
using System.Runtime.Remoting.Messaging;
using Abp;
using Abp.Runtime.Session;

namespace EldaRo.Runtime.Session
{
    public interface ICalrivexSession : IAbpSession
    {
        string UserName { get; }

        string RealName { get; }

        string PhoneNumber { get; }

        string EmailAddress { get; }

        string AccountNo { get; }

        string AvatarImagePath { get; }
        int? UserType { get; }

        /// <summary>
        /// 用户类型
        /// </summary>
        int? AccountType { get; }

        List<string> UserRoles { get;  }

        List<string> UserRoleIds { get;  }


        Claim GetClaim(string type);

    }
}
