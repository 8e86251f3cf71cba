// Stand-in for ASP.NET Boilerplate's auditing (Abp.Auditing), which NuGet does not serve here.
using System;

namespace Abp.Auditing
{
    /// <summary>
    /// What one audited call recorded.
    /// </summary>
    public class AuditInfo
    {
        public int? TenantId { get; set; }
        public long? UserId { get; set; }
        public long? ImpersonatorUserId { get; set; }
        public int? ImpersonatorTenantId { get; set; }
        public string ServiceName { get; set; }
        public string MethodName { get; set; }
        public string Parameters { get; set; }
        public DateTime ExecutionTime { get; set; }
        public int ExecutionDuration { get; set; }
        public string ClientIpAddress { get; set; }
        public string ClientName { get; set; }
        public string BrowserInfo { get; set; }
        public string CustomData { get; set; }
        public Exception Exception { get; set; }
    }
}
