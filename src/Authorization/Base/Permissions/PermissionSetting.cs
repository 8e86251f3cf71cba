/*
 * Entity stored in Sys_Permissions that holds one permission row for a role or member, with
 * creation auditing, an optional tenant, and nullable Master and Access values paired with their
 * string values.
 */
using EldaRo.CalrivexBase;
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using EldaRo.ToolCommon.StringModel;

namespace EldaRo.Authorization.Base.Permissions
{
    /// <summary>
    /// 角色和成员的权限
    /// Name:为页面或是菜单名+"@"+用户群体ID
    /// </summary>
    [Table("Sys_Permissions")]
    public class PermissionSetting : CreationAuditedEntity<long>, IMayHaveTenant
    {
        /// <summary>
        /// Lengths used by the StringLength attributes on Name, MasterValue and AccessValue.
        /// </summary>
        public const int NameMaxLength = 500;
        public const int MasterValueMaxLength = 100;
        public const int AccessValueMaxLength = 500;

        /// <summary>
        /// Null means the row belongs to no tenant, as IMayHaveTenant allows.
        /// </summary>
        public virtual int? TenantId { get; set; }

        [Required(AllowEmptyStrings = false)]
        [StringLength(NameMaxLength)]
        public virtual string Name { get; set; }
        public int? Master { get; set; }
        [StringLength(MasterValueMaxLength)]
        public string MasterValue { get; set; }
        public int? Access { get; set; }

        /// <summary>
        /// AccessValue[0]=
        /// T:(tables),
        /// U:(tableFieldUpdate),
        /// D:(tableFieldSearchDefault),
        /// R:(tableFieldRequire),
        /// S:(tableFieldSearch),
        /// H:(tableFieldHide)
        /// </summary>
        [StringLength(AccessValueMaxLength)]
        public string AccessValue { get; set; }

        /// <summary>
        /// 是否允许
        /// 默认为true
        /// </summary>
        public virtual bool IsGranted { get; set; }

        /// <summary>
        /// New settings start granted, so a denial must set IsGranted to false.
        /// </summary>
        public PermissionSetting()
        {
            IsGranted = true;
        }
    }
}
