using Abp.Domain.Entities;

namespace EldaRo.Authorization.Base.Users
{
    /// <summary>
    /// A tenant, found at login by its TenancyName.
    /// </summary>
    public abstract class TenantBase : Entity<int>
    {
        protected TenantBase()
        {
            IsActive = true;
        }

        public virtual string TenancyName { get; set; }

        public virtual string Name { get; set; }

        public virtual bool IsActive { get; set; }
    }
}
