using System;
using System.Collections.Generic;

namespace EldaRo.Authorization.Base.Users
{
    /// <summary>
    /// The permission names granted to one user, as kept in the user permission cache.
    /// </summary>
    [Serializable]
    public class UserPermissionCacheItem
    {
        public UserPermissionCacheItem()
        {
            GrantedPermissions = new HashSet<string>();
        }

        public UserPermissionCacheItem(long userId) : this()
        {
            UserId = userId;
        }

        public long UserId { get; set; }

        public HashSet<string> GrantedPermissions { get; set; }
    }
}
