/*
 * Kinds of element an expression is built from, explicitly numbered 0 through 6.
 */
namespace EldaRo.Expr
{
    /// <summary>
    /// 表达式计算元素
    /// </summary>
    public enum ExprElements
    {
        Function = 0,
        String = 1,
        Operator = 2,
        Variable = 3,
        Expression = 4,
        Value = 5,
        Unknown = 6
    }
}
