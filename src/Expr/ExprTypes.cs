/*
 * Types used in expression evaluation, explicitly numbered 0 through 8, with DateTime last at 8
 * after Operator.
 */
namespace EldaRo.Expr
{
    /// <summary>
    /// 表达式计算类型
    /// </summary>
    public enum ExprTypes
    {
        String = 0,
        Integer = 1,
        Decimal = 2,
        Date = 3,
        DateAdd = 4,
        Bool = 5,
        Variable = 6,
        Operator = 7,
        DateTime = 8
    }
}
