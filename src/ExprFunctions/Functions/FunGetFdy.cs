using System;
using EldaRo.Expr;
using EldaRo.ToolCommon.StringModel;

namespace EldaRo.ExprFunctions.Functions
{
    public class FunGetFdy : ICalrivexFunction
    {
        /// <summary>
        /// 返回指定日期或服务器系统日期所属年第1天
        /// 
        /// 用法示例：
        /// 设置=GETFDY
        ///     返回服务器当天所属年的第1天
        /// 
        /// 设置=GETFDY(to_date('2015-05-28','yyyy-mm-dd'))
        ///     返回2015-05-28所属年的第1天，即2015的第1天：2015-01-01
        /// 
        /// 设置=GETFDY('2015')
        ///     返回2015的第1天：2015-01-01
        /// 
        /// </summary>
        /// <param name="exprObj"></param>
        /// <returns></returns>

        public string Invoke(ExprObject exprObj)
        {
            var lnYear = DateTime.Now.Year;
            var loParam = exprObj.GetChild(0);
            if (loParam != null)
            {
                // The text decides, not the node, so a quoted number is a year too.
                var loType = EvalExpr.GetExprTypes(loParam.Expr);
                // A number is the year itself, as in GETFDY('2015'). Anything else is parsed as a
                // date and its year is used. With no argument, the current year applies.
                if (loType == ExprTypes.Integer || loType == ExprTypes.Decimal)
                {
                    lnYear = loParam.Expr.ValI();
                }
                else
                {
                    var ldDate = loParam.Expr.StrToDt();
                    lnYear = ldDate.Year;
                }
            }

            return string.Format("{0}-01-01", lnYear);
        }
    }
}
