/*
 * Entity stored in Sys_AuditLogs that records one audited call, with indexed tenant and user ids.
 * CreateFromAuditInfo copies an ABP AuditInfo and a user name into a new SysLog, cutting each long
 * string to the static limits declared at the top. ToString renders a one-line summary of the
 * call.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Abp.Auditing;
using Abp.Domain.Entities;
using Abp.Extensions;

namespace EldaRo.Authorization.Base.SystemInfo
{
    [Table("Sys_AuditLogs")]
    public class SysLog : Entity<long>, IMustHaveTenant
    {
        /// <summary>
        /// These are static fields, not constants, so changing one alters truncation in every later
        /// CreateFromAuditInfo call.
        /// </summary>
        public static int MaxServiceNameLength = 256;
        public static int MaxMethodNameLength = 256;
        public static int MaxParametersLength = 1024;
        public static int MaxClientIpAddressLength = 64;
        public static int MaxClientNameLength = 128;
        public static int MaxBrowserInfoLength = 512;
        public static int MaxExceptionLength = 2000;
        public static int MaxCustomDataLength = 2000;

        /// <summary>
        /// IMustHaveTenant needs a non-null id, so CreateFromAuditInfo falls back to tenant 1 when
        /// the audit has none.
        /// </summary>
        [Index]
        public virtual int TenantId { get; set; }

        [Index]
        public virtual long? UserId { get; set; }

        public virtual string UserName { get; set; }

        public virtual string ServiceName { get; set; }
        public virtual string ServiceNameLang { get; set; }

        public virtual string MethodName { get; set; }
        public virtual string MethodNameLang { get; set; }

        public virtual string Parameters { get; set; }
   
        public virtual DateTime ExecutionTime { get; set; }

        /// <summary>
        /// Duration in milliseconds, as the ToString text states.
        /// </summary>
        public virtual int ExecutionDuration { get; set; }

        public virtual string ClientIpAddress { get; set; }

        public virtual string ClientName { get; set; }

        public virtual string BrowserInfo { get; set; }

        public virtual string Exception { get; set; }

        public virtual long? ImpersonatorUserId { get; set; }

        public virtual int? ImpersonatorTenantId { get; set; }

        public virtual string CustomData { get; set; }

        /// <summary>
        /// 日志类型
        /// 请求-1-接口Web请求日志
        /// 数据-2-数据处理日志
        /// 异常-99-系统异常日志
        /// </summary>
        public virtual int LogType { get; set; }

        /// <summary>
        ///     Creates <see cref="SysLog" /> from given <see cref="AuditInfo" />.
        /// </summary>
        public virtual SysLog CreateFromAuditInfo(AuditInfo auditInfo, string userName)
        {
            // Null when the call raised no exception, and TruncateWithPostfix then leaves it null.
            var exceptionStr = auditInfo.Exception?.ToString();
            var curTenantId = auditInfo.TenantId;
            // Builds a new object and leaves this instance unchanged. LogType, ServiceNameLang and
            // MethodNameLang are not set, so LogType stays 0 and the Lang fields stay null.
            // TruncateWithPostfix keeps strings within the limit by ending cut ones with "...": a
            // 300-character service name becomes its first 253 characters plus "...", 256 in all.
            var auditLog = new SysLog
            {
                TenantId = curTenantId != null ? curTenantId.Value : 1,
                UserId = auditInfo.UserId,
                UserName = userName,
                ServiceName = auditInfo.ServiceName.TruncateWithPostfix(MaxServiceNameLength),
                MethodName = auditInfo.MethodName.TruncateWithPostfix(MaxMethodNameLength),
                Parameters = auditInfo.Parameters.TruncateWithPostfix(MaxParametersLength),
                ExecutionTime = auditInfo.ExecutionTime,
                ExecutionDuration = auditInfo.ExecutionDuration,
                ClientIpAddress = auditInfo.ClientIpAddress.TruncateWithPostfix(MaxClientIpAddressLength),
                ClientName = auditInfo.ClientName.TruncateWithPostfix(MaxClientNameLength),
                BrowserInfo = auditInfo.BrowserInfo.TruncateWithPostfix(MaxBrowserInfoLength),
                Exception = exceptionStr.TruncateWithPostfix(MaxExceptionLength),
                ImpersonatorUserId = auditInfo.ImpersonatorUserId,
                ImpersonatorTenantId = auditInfo.ImpersonatorTenantId,
                CustomData = auditInfo.CustomData.TruncateWithPostfix(MaxCustomDataLength)
            };

            return auditLog;
        }

        public override string ToString()
        {
            // A null UserId prints as an empty string.
            return string.Format("AUDIT LOG: {0}.{1} is executed by user {2} in {3} ms from {4} IP address.", ServiceName, MethodName, UserId, ExecutionDuration, ClientIpAddress);
        }
    }
}
