using Abp.Collections;

namespace EldaRo.Zero.Configuration
{
    public interface IUserManagementConfig
    {
        /// <summary>
        /// 用户登录验证
        /// List of external authentication sources.
        /// </summary>
        ITypeList<object> ExternalAuthenticationSources { get; set; }
    }
}
