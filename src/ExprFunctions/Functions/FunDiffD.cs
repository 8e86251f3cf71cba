/*
 * Returns, as text, the whole days from the second date argument to the first, read from children
 * 0 and 2 through StrToDt; a missing argument gives "0".
 */
using EldaRo.Expr;
using EldaRo.ToolCommon.StringModel;

namespace EldaRo.ExprFunctions.Functions
{
    public class FunDiffD : ICalrivexFunction
    {
        /// <summary>
        /// 计算两个日期之间的天数
        /// </summary>
        /// <param name="exprObj"></param>
        /// <returns></returns>        
        public string Invoke(ExprObject exprObj)
        {
            var lnDays = 0;
            // 取第1个参数
            var loExpr1 = exprObj.GetChild(0);
            // 取第2个参数
            var loExpr2 = exprObj.GetChild(2);
            if (loExpr1 != null && loExpr2 != null)
            {
                var ldDate1 = loExpr1.Expr.StrToDt();
                var ldDate2 = loExpr2.Expr.StrToDt();
                // TimeSpan.Days drops any partial day: 2015-05-28 minus 2015-05-01 gives 27, and
                // swapping them gives -27.
                lnDays = (ldDate1 - ldDate2).Days;
            }

            return lnDays.ToString(); ;
        }
    }
}
