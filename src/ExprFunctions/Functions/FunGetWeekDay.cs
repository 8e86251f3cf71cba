/*
 * Returns the weekday of today or of the first argument as the DayOfWeek enum name, such as
 * "Sunday", not as a number.
 */
using System;
using EldaRo.Expr;
using EldaRo.ToolCommon.StringModel;

namespace EldaRo.ExprFunctions.Functions
{
    public class FunGetWeekDay : ICalrivexFunction
    {
        public string Invoke(ExprObject exprObj)
        {
            var lcDay = DateTime.Now.DayOfWeek;
            if (exprObj.ChildCount > 0)
            {
                var loParam = exprObj.GetChild(0);
                lcDay = loParam.Expr.StrToDt().DayOfWeek;
            }
            return lcDay.ToString();
        }
    }
}
