/*
 * Kinds of source a data query reads: table, query, view or empty.
 */
namespace EldaRo.CalrivexDataQuery
{
    /// <summary>
    /// 数据查询的源类型
    /// </summary>
    public enum CalrivexDsSourceType
    {
        Table,
        Query,
        View,
        Empty
    }
}
