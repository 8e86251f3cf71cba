using Abp.Dependency;
using Abp.Extensions;

namespace EldaRo.Storage
{
    /// <summary>
    /// Registered as transient, so each resolve yields a new instance.
    /// </summary>
    public interface ITempFileCacheManager : ITransientDependency
    {
        /// <summary>
        /// The token is the key that GetFile later uses to read back this content.
        /// </summary>
        void SetFile(string token, byte[] content);

        /// <summary>
        /// 设置文件
        /// </summary>
        /// <param name="token"></param>
        /// <param name="content"></param>
        /// <param name="min"></param>
        void SetFile(string token, byte[] content, int min);


        /// <summary>
        /// 获得文件对象
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        byte[] GetFile(string token);
    }
}
