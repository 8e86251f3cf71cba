/*
 * Returns the year of today or of the first argument as a number written as text.
 */
using System;
using EldaRo.Expr;
using EldaRo.ToolCommon.StringModel;

namespace EldaRo.ExprFunctions.Functions
{
    public class FunGetYear : ICalrivexFunction
    {
        public string Invoke(ExprObject exprObj)
        {
            var lcYear = DateTime.Now.Year;
            if (exprObj.ChildCount > 0)
            {
                var loParam = exprObj.GetChild(0);
                lcYear = loParam.Expr.StrToDt().Year;
            }
            return lcYear.ToString();
        }
    }
}
