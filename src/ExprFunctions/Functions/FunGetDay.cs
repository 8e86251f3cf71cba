/*
 * Returns the day of the month, 1 to 31, of today or of the first argument, written as a number.
 */
using System;
using EldaRo.Expr;
using EldaRo.ToolCommon.StringModel;

namespace EldaRo.ExprFunctions.Functions
{
    public class FunGetDay : ICalrivexFunction
    {
        public string Invoke(ExprObject exprObj)
        {
            var lcDay = DateTime.Now.Day;
            if (exprObj.ChildCount > 0)
            {
                var loParam = exprObj.GetChild(0);
                lcDay = loParam.Expr.StrToDt().Day;
            }
            return lcDay.ToString();
        }
    }
}
