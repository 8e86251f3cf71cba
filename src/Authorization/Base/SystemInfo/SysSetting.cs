/*
 * Entity stored in Sys_Settings that holds one named setting value, audited on creation and
 * change, optionally scoped to a tenant and to a user, with a display name, type, description and
 * remark.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Abp.Domain.Entities.Auditing;
using Abp.Domain.Entities;
using System;

namespace EldaRo.Authorization.Base.SystemInfo
{
    [Table("Sys_Settings")]
    public class SysSetting : AuditedEntity<long>, IMayHaveTenant
    {
        public const int MaxNameLength = 256;
        /// <summary>
        /// int.MaxValue makes the StringLength on Value effectively unbounded.
        /// </summary>
        public const int MaxValueLength = int.MaxValue;
        public const int DisplayNameMaxLength = 50;
        public const int DescriptionMaxLength = 500;
        public const int RemarkMaxLength = 500;

        /// <summary>
        /// Null for settings not bound to a tenant, as IMayHaveTenant allows.
        /// </summary>
        [Index]
        public int? TenantId { get; set; }

        /// <summary>
        /// 系统预设内容null，1-10为系统预设内容，用户不允许修改
        /// </summary>
        [Index]
        public long? UserId { get; set; }

        /// <summary>
        /// Required: validation rejects a null Name, and by default an empty one too.
        /// </summary>
        [Required]
        [StringLength(MaxNameLength)]
        public string Name { get; set; }

        [StringLength(MaxValueLength)]
        public string Value { get; set; }

        [StringLength(DisplayNameMaxLength)]
        public string DisplayName { get; set; }
        /// <summary>
        /// 类型
        /// </summary>
        public int? Type { get; set; }

        /// <summary>
        /// 说明
        /// </summary>
        [StringLength(DescriptionMaxLength)]
        public string Description { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        [StringLength(RemarkMaxLength)]
        public string Remark { get; set; }

        /// <summary>
        /// Creates a new <see cref="SysSetting"/> object.
        /// </summary>
        public SysSetting()
        {

        }

        /// <summary>
        /// Creates a new <see cref="SysSetting"/> object.
        /// </summary>
        public SysSetting(int? tenantId, long? userId, string name, string value, string displayName, int? type = null)
        {
            // Description and Remark are left null, and type defaults to null when omitted.
            TenantId = tenantId;
            UserId = userId;
            Name = name;
            Value = value;
            DisplayName = displayName;
            Type = type;
        }
    }
}
