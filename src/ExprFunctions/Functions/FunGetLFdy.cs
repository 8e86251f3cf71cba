/*
 * Returns the last day of a year by taking FunGetFdy's first day for the same arguments, adding
 * one year and subtracting one day.
 */
using System;
using EldaRo.Expr;
using EldaRo.ToolCommon.StringModel;

namespace EldaRo.ExprFunctions.Functions
{
    public class FunGetLFdy : ICalrivexFunction
    {
        /// <summary>
        /// One FunGetFdy is kept per instance; it holds no state between calls.
        /// </summary>
        private readonly FunGetFdy _fdy = new FunGetFdy();

        /// <summary>
        /// 返回指定日期或服务器系统日期所属年最后1天
        /// 
        /// 用法示例：
        /// 设置=GETLFDY
        ///     返回服务器当天所属年的最后1天
        /// 
        /// 设置=GETLFDY(to_date('2015-05-28','yyyy-mm-dd'))
        ///     返回2015-05-28所属年的最后1天，即2015年的最后1天：2015-12-31
        /// 
        /// 设置=GETLFDY('2015')
        ///     返回2015年的最后1天：2015-12-31
        /// 
        /// </summary>
        /// <param name="exprObj"></param>
        /// <returns></returns>
        public string Invoke(ExprObject exprObj)
        {
            var fdy = _fdy.Invoke(exprObj);
            // E.g. 2015-01-01 moves to 2016-01-01, and one day back gives 2015-12-31.
            return ((fdy.StrToDt().AddYears(1) - new TimeSpan(1, 0, 0, 0))).DtToDateStr();
        }
    }
}
