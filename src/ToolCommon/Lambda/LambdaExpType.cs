/*
 * Comparison operations for building lambda predicates, covering equality, ordering, Contains and
 * NotContains, with values 0 through 7 in declaration order.
 */
using System.Linq.Expressions;
using EldaRo.ToolCommon;

namespace EldaRo.ToolCommon.Lambda
{
    /// <summary>
    /// Lambda表达式的操作类型
    /// </summary>
    public enum LambdaExpType
    {
        Equal,
        NotEqual,
        Greater,
        Less,
        GreaterOrEqual,
        LessOrEqual,
        Contains,
        NotContains,
    }
}
