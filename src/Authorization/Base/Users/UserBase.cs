using System;
using Abp.Domain.Entities;

namespace EldaRo.Authorization.Base.Users
{
    /// <summary>
    /// The user fields that login reads. A null TenantId marks a host user.
    /// </summary>
    public abstract class UserBase : Entity<long>, IMayHaveTenant
    {
        protected UserBase()
        {
            IsActive = true;
            IsLockoutEnabled = true;
        }

        public virtual int? TenantId { get; set; }

        public virtual string UserName { get; set; }

        public virtual string EmailAddress { get; set; }

        /// <summary>
        /// The hashed password, never the plain text.
        /// </summary>
        public virtual string Password { get; set; }

        public virtual bool IsActive { get; set; }

        public virtual bool IsLockoutEnabled { get; set; }

        /// <summary>
        /// The user is locked out until this time (UTC).
        /// </summary>
        public virtual DateTime? LockoutEndDateUtc { get; set; }

        public virtual int AccessFailedCount { get; set; }
    }
}
