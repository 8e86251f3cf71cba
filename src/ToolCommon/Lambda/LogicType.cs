/*
 * Logical connective for joining conditions; And is 0 and Or is 1.
 */
using System.Linq.Expressions;
using EldaRo.ToolCommon;

namespace EldaRo.ToolCommon.Lambda
{
    /// <summary>
    /// 逻辑运算符
    /// </summary>
    public enum LogicType
    {
        And,
        Or
    }
}
