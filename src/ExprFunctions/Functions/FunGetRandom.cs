using System;
using EldaRo.Expr;
using EldaRo.ToolCommon.StringModel;

namespace EldaRo.ExprFunctions.Functions
{
    public class FunGetRandom : ICalrivexFunction
    {
        /// <summary>
        ///     返回一个随机字符串数字
        ///     1、GETRANDOM 无参数时返回0
        ///     2、GETRANDOM(90) 表示从0到90随机取整数
        ///     3、GETRANDOM(50,90) 表示从50到90随机取整数
        /// </summary>
        /// <param name="exprObj"></param>
        /// <returns></returns>
        public string Invoke(ExprObject exprObj)
        {
            var loExpr1 = exprObj.GetChild(0);
            var loExpr2 = exprObj.GetChild(2);
            //取第一个参数
            var lnArg = (loExpr1 == null) ? 0 : loExpr1.Expr.ValI();
            var lnM = lnArg;
            //取第二个参数
            var lnN = (loExpr2 == null) ? 0 : loExpr2.Expr.ValI();

            // With one argument, that argument becomes the upper bound, clamped to 0..100, and the
            // lower bound is 0. So GETRANDOM(250) draws from 0 up to 100, both included.
            if (lnN == 0)
            {
                lnN = lnM > 100 ? 100 : (lnM < 0 ? 0 : lnM);
                lnM = 0;
            }
            if (lnN < lnM)
            {
                var lnX = lnN;
                lnN = lnM;
                lnM = lnX;
            }
            // Random.Next excludes its upper bound, so 1 is added to include it; no arguments give 0.
            return new Random().Next(lnM, lnN + 1).ToString();
        }
    }
}
