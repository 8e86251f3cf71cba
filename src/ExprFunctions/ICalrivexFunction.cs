/*
 * Expression functions receive an ExprObject and return their result as a string.
 */
using EldaRo.Expr;

namespace EldaRo.ExprFunctions
{
    public interface ICalrivexFunction
    {
        string Invoke(ExprObject exprObj);
    }
}
