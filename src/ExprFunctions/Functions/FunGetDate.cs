/*
 * Returns today's date, or the date parsed from the first argument, as text from DtToDateStr.
 */
using System;
using EldaRo.Expr;
using EldaRo.ToolCommon.StringModel;

namespace EldaRo.ExprFunctions.Functions
{
    public class FunGetDate : ICalrivexFunction
    {
        public string Invoke(ExprObject exprObj)
        {
            var lcDateStr = DateTime.Now.DtToDateStr();
            if (exprObj.ChildCount > 0)
            {
                var loParam = exprObj.GetChild(0);
                lcDateStr = loParam.Expr.StrToDt().DtToDateStr();
            }
            return lcDateStr;
        }
    }
}
