/*
 * Permission operation categories numbered from 1: All 1, Create 2 through Query 5.
 */
namespace EldaRo.Authorization.Base.Permissions
{
    /// <summary>
    /// 权限分类
    /// </summary>
    public enum OperType
    {
        All = 1,

        Create,
        Update,
        Delete,
        Query
    }
}
