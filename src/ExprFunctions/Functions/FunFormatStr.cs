/*
 * Treats the first argument as a .NET composite format string and fills {0}, {1} and so on from
 * the later arguments; a lone argument comes back unchanged.
 */
using EldaRo.Expr;
using EldaRo.ToolCommon.StringModel;

namespace EldaRo.ExprFunctions.Functions
{
    public class FunFormatStr : ICalrivexFunction
    {
        /// <summary>
        /// 根据输入的格式返回字符串
        /// </summary>
        /// <param name="exprObj"></param>
        /// <returns></returns>        
        public string Invoke(ExprObject exprObj)
        {
            string lcExpr = "";
            // 第1个参数
            var loExpr1 = exprObj.GetChild(0);
            if (loExpr1 != null)
            {
                lcExpr = loExpr1.Expr;
                // 只有1个参数时，就当前
                if (exprObj.ChildCount > 1)
                {
                    // Arguments sit at even child indexes 2, 4 and so on. For five children
                    // (format, separator, a, separator, b) the array has 2 slots: index 2 fills
                    // slot 0 and index 4 fills slot 1.
                    var loParam = new object[exprObj.ChildCount / 2];
                    for (var lnR = 2; lnR < exprObj.ChildCount; lnR++)
                    {
                        if ((lnR % 2 == 0))
                        {
                            var lnV = (lnR / 2) - 1;
                            loParam[lnV] = exprObj.GetChild(lnR).Expr;
                        }
                    }
                    // string.Format throws a FormatException when a placeholder index is beyond
                    // the filled slots.
                    lcExpr = string.Format(lcExpr, loParam);
                }
            }
            return lcExpr;
        }
    }
}
