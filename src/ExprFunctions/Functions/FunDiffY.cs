/*
 * Returns, as text, the first date argument's year minus the second's; a missing argument gives
 * "0".
 */
using EldaRo.Expr;
using EldaRo.ToolCommon.StringModel;

namespace EldaRo.ExprFunctions.Functions
{
    public class FunDiffY : ICalrivexFunction
    {
        /// <summary>
        /// 计算两个日期之间的年份数
        /// </summary>
        /// <param name="poRoot"></param>
        /// <returns></returns>        
        public string Invoke(ExprObject poRoot)
        {
            // 取第1个参数
            var loExpr1 = poRoot.GetChild(0);
            // 取第2个参数
            var loExpr2 = poRoot.GetChild(2);
            var lnYears = 0;
            if (loExpr1 != null && loExpr2 != null)
            {
                var ldDate1 = StringHelper.StrToDt(loExpr1.Expr);
                var ldDate2 = StringHelper.StrToDt(loExpr2.Expr);
                // Only year numbers count, so 2016-01-01 against 2015-12-31 still gives 1.
                lnYears = ldDate1.Year - ldDate2.Year;
            }

            return lnYears.ToString(); ;
        }
    }
}
