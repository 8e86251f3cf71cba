/*
 * Returns the month number, 1 to 12, of today or of the first argument, written as text.
 */
using System;
using EldaRo.Expr;
using EldaRo.ToolCommon.StringModel;

namespace EldaRo.ExprFunctions.Functions
{
    public class FunGetMonth : ICalrivexFunction
    {
        public string Invoke(ExprObject exprObj)
        {
            var lcMonth = DateTime.Now.Month;
            if (exprObj.ChildCount > 0)
            {
                var loParam = exprObj.GetChild(0);
                lcMonth = loParam.Expr.StrToDt().Month;
            }
            return lcMonth.ToString();
        }
    }
}
