/*
 * Returns, as text, how many calendar months the first date argument lies after the second; a
 * missing argument gives "0".
 */
using EldaRo.Expr;
using EldaRo.ToolCommon.StringModel;

namespace EldaRo.ExprFunctions.Functions
{
    public class FunDiffM : ICalrivexFunction
    {
        /// <summary>
        /// 计算两个日期之间的月份数
        /// </summary>
        /// <param name="exprObj"></param>
        /// <returns></returns>        
        public string Invoke(ExprObject exprObj)
        {
            var lnMonths = 0;
            // 取第1个参数
            var loExpr1 = exprObj.GetChild(0);
            // 取第2个参数
            var loExpr2 = exprObj.GetChild(2);
            if (loExpr1 != null && loExpr2 != null)
            {
                var ldDate1 = StringHelper.StrToDt(loExpr1.Expr);
                var ldDate2 = StringHelper.StrToDt(loExpr2.Expr);
                // Counts month numbers only, ignoring days: 2016-01-01 against 2015-12-31 gives
                // (2016*12+1) - (2015*12+12) = 24193 - 24192 = 1.
                lnMonths = (ldDate1.Year * 12 + ldDate1.Month) - (ldDate2.Year * 12 + ldDate2.Month);
            }

            return lnMonths.ToString(); ;
        }
    }
}
