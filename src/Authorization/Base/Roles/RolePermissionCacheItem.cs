using System;
using System.Collections.Generic;

namespace EldaRo.Authorization.Base.Roles
{
    /// <summary>
    /// The permission names granted to one role, as kept in the role permission cache.
    /// </summary>
    [Serializable]
    public class RolePermissionCacheItem
    {
        public RolePermissionCacheItem()
        {
            GrantedPermissions = new HashSet<string>();
        }

        public RolePermissionCacheItem(int roleId) : this()
        {
            RoleId = roleId;
        }

        public int RoleId { get; set; }

        public HashSet<string> GrantedPermissions { get; set; }
    }
}
