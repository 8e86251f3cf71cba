using Abp.Domain.Entities;
using EldaRo.Authorization.Base.Users;

namespace EldaRo.Authorization.Roles
{
    /// <summary>
    /// A role of the users of type TUser. A null TenantId marks a host role.
    /// </summary>
    public class CalrivexSysRole<TUser> : Entity<int>, IMayHaveTenant where TUser : UserBase
    {
        public virtual int? TenantId { get; set; }

        public virtual string Name { get; set; }

        public virtual string DisplayName { get; set; }
    }
}
