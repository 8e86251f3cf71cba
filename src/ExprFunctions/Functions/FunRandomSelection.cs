/*
 * Draws an integer from 0 to 99 and returns "TRUE" when it lies inside a range built from the
 * arguments, otherwise "FALSE".
 */
using System;
using EldaRo.Expr;
using EldaRo.ToolCommon.StringModel;

namespace EldaRo.ExprFunctions.Functions
{
    /// <summary>
    /// 随机返回TRUE或FALSE
    /// 1、参数一个时，如果随机数不大于参数TRUE，否则FALSE
    /// 2、参数二个时，在参数中时返回TRUE，否则返回FALSE
    /// </summary>
    public class FunRandomSelection : ICalrivexFunction
    {
        public string Invoke(ExprObject exprObj)
        {
            var lcResult = "TRUE";
            // 取第1个参数
            var loExpr1 = exprObj.GetChild(0);
            // 取第2个参数
            var loExpr2 = exprObj.GetChild(2);
            var lnMin = (loExpr1 == null) ? 0 : loExpr1.Expr.ValI();
            var lnMax = (loExpr2 == null) ? 0 : loExpr2.Expr.ValI();
            // One argument, or a second that ValI reads as 0, gives the range 0 to that argument,
            // clamped to 0..100. E.g. 30 makes 31 of the 100 draws TRUE.
            if (lnMax == 0)
            {
                lnMax = lnMin > 100 ? 100 : (lnMin < 0 ? 0 : lnMin);
                lnMin = 0;
            }
            else
            {
                // With two arguments both bounds are clamped to 0..100 and swapped below if
                // reversed.
                lnMin = lnMin > 100 ? 100 : (lnMin < 0 ? 0 : lnMin);
                lnMax = lnMax > 100 ? 100 : (lnMax < 0 ? 0 : lnMax);
            }
            if (lnMax < lnMin)
            {
                var lcTemp = lnMax;
                lnMax = lnMin;
                lnMin = lcTemp;
            }
            // Random.Next excludes its upper bound, so draws run 0 to 99 and a maximum of 100
            // makes every draw TRUE.
            int lnNumber = new Random().Next(0, 100);
            if (lnNumber < lnMin || lnNumber > lnMax)
            {
                lcResult = "FALSE";
            }
            return lcResult;
        }
    }
}
