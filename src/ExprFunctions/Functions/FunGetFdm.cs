/*
 * Builds the first day of a month as text, from a date argument, from year and month arguments, or
 * from today.
 */
using System;
using EldaRo.Expr;
using EldaRo.ToolCommon.StringModel;

namespace EldaRo.ExprFunctions.Functions
{
    public class FunGetFdm : ICalrivexFunction
    {
        /// <summary>
        /// 返回指定日期或服务器系统日期所属月第1天
        /// 
        /// 用法示例：
        /// 设置=GETFDM
        ///     返回服务器当天所属月的第1天
        /// 
        /// 设置=GETFDM(to_date('2015-05-28','yyyy-mm-dd'))
        ///     返回2015-05-28所属月的第1天，即2015年05月份的第1天：2015-05-01
        /// 
        /// 设置=GETFDM('2015','05')
        ///     返回2015年5月份的第1天：2015-05-01
        /// 
        /// </summary>
        /// <param name="exprObj"></param>
        /// <returns></returns>

        public string Invoke(ExprObject exprObj)
        {
            var lnYear = DateTime.Now.Year;
            var lnMonth = DateTime.Now.Month;
            var loParam = exprObj.GetChild(0);
            if (loParam != null)
            {
                // A date-typed argument gives year and month together; otherwise child 0 is read
                // as the year and child 2 as the month.
                var loType = EvalExpr.GetExprTypes(loParam);
                if (loType == ExprTypes.Date || loType == ExprTypes.DateTime)
                {
                    var ldDate = loParam.Expr.StrToDt();
                    lnYear = ldDate.Year;
                    lnMonth = ldDate.Month;
                }
                else
                {
                    lnYear = loParam.Expr.ValI();
                    // A year that ValI reads as 0, such as non-numeric text, falls back to the
                    // current year.
                    if (lnYear == 0)
                    {
                        lnYear = System.DateTime.Now.Year;
                    }
                    loParam = exprObj.GetChild(2);
                    if (loParam != null)
                    {
                        lnMonth = loParam.Expr.ValI();
                    }
                    // A missing month keeps the current month, and a month ValI reads as 0 falls
                    // back to it as well.
                    if (lnMonth == 0)
                    {
                        lnMonth = System.DateTime.Now.Month;
                    }
                }
            }

            // Parts are not zero-padded or range-checked: year 2015 and month 5 give "2015-5-01".
            return string.Format("{0}-{1}-01", lnYear, lnMonth);
        }
    }
}
