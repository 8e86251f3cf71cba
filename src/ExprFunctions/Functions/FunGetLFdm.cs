/*
 * Returns the last day of a month by taking FunGetFdm's first day for the same arguments, adding
 * one month and subtracting one day.
 */
using System;
using EldaRo.Expr;
using EldaRo.ToolCommon.StringModel;

namespace EldaRo.ExprFunctions.Functions
{
    public class FunGetLFdm : ICalrivexFunction
    {
        /// <summary>
        /// One FunGetFdm is kept per instance; it holds no state between calls.
        /// </summary>
        readonly FunGetFdm _fdm = new FunGetFdm();

        /// <summary>
        /// 返回指定日期或服务器系统日期所属月最后1天
        /// 
        /// 用法示例：
        /// 设置=GETLFDM
        ///     返回服务器当天所属月的最后1天
        /// 
        /// 设置=GETLFDM(to_date('2015-05-28','yyyy-mm-dd'))
        ///     返回2015-05-28所属月的最后1天，即2015年05月份的最后1天：2015-05-31
        /// 
        /// 设置=GETLFDM('2015','05')
        ///     返回2015年5月份的最后1天：2015-05-31
        /// 
        /// </summary>
        /// <param name="exprObj"></param>
        /// <returns></returns>
        public string Invoke(ExprObject exprObj)
        {
            var fdm = _fdm.Invoke(exprObj);
            // E.g. a first day of 2015-02-01 moves to 2015-03-01, and one day back gives
            // 2015-02-28, so month length and leap years come from DateTime.
            return ((fdm.StrToDt().AddMonths(1) - new TimeSpan(1, 0, 0, 0))).DtToDateStr();
        }
    }
}
