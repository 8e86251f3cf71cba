/*
 * Cuts a substring from the first argument by a zero-based start (child 2), an optional length
 * (child 4) and an optional direction (child 6). With the left direction, start counts from the
 * left and the length is clipped to the text, so ('ABCDEF', 1, 3) gives "BCD" and ('ABCDEF', 2)
 * gives "CDEF". With "R", the last start characters are dropped first and the length is then taken
 * from the right end of what remains.
 */
using EldaRo.Expr;
using EldaRo.ToolCommon.StringModel;

namespace EldaRo.ExprFunctions.Functions
{
    public class FunSubStr : ICalrivexFunction
    {
        public string Invoke(ExprObject exprObj)
        {
            // 源字符串
            string lcSrc = "";
            // 第1个参数
            var loExpr1 = exprObj.GetChild(0);
            if (loExpr1 != null)
            {
                lcSrc = loExpr1.Expr;
                // 第2个参数
                loExpr1 = exprObj.GetChild(2);
                if (loExpr1 != null)
                {
                    //截取开始位置
                    int lnStart = loExpr1.Expr.ValI();
                    // Without a length argument the whole source length is used, and the clip
                    // below cuts it back to the rest of the string.
                    var lnLength = lcSrc.Length;
                    string lcDirection = "L";
                    // 取第3个参数
                    loExpr1 = exprObj.GetChild(4);
                    if (loExpr1 != null)
                    {
                        // 截取长度
                        lnLength = loExpr1.Expr.ValI();
                        // A length that ValI reads as 0 lets that same argument select the
                        // direction: "R" picks right, anything else left. A left cut with length 0
                        // returns "".
                        if (lnLength == 0)
                        {
                            lcDirection = loExpr1.Expr.ToUpper() == "R" ? "R" : "L";
                        }
                    }
                    // 取第4个参数
                    loExpr1 = exprObj.GetChild(6);
                    if (loExpr1 != null)
                    {
                        // Any text is accepted here, but only "R" after uppercasing takes the
                        // right path; everything else cuts from the left.
                        lcDirection = loExpr1.Expr.ToUpper();
                    }
                    if (lnStart < 0)
                    {
                        lnStart = 0;
                    }
                    // 不是从开头时，找开始截取的位置
                    int lnLen;
                    // A start at or past the end of the text returns "", and a negative start was
                    // already raised to 0.
                    if (lnStart < lcSrc.Length)
                    {
                        if (lcDirection == "R")
                        {
                            // Drops start characters from the end, e.g. ('ABCDEF', 1, 2, 'R')
                            // leaves "ABCDE".
                            lcSrc = lcSrc.Substring(0, lcSrc.Length - lnStart);
                            // 如果方向参数没有，并且是从右往左，则返回全部字符串
                            if ((loExpr1 == null))
                            {
                                return lcSrc;
                            }
                            // The cut then begins length characters before the new end: 5 - 2 = 3,
                            // so Substring(3, 2) gives "DE". A length past the start clamps the
                            // offset to 0.
                            lnLen = lcSrc.Length - lnLength;
                            if (lnLen < 0)
                            {
                                lnLen = 0;
                            }
                        }
                        else
                        {
                            lnLen = lnStart;
                        }
                        // 如果长度大于字符串长度时
                        if (lnLength + lnLen > lcSrc.Length)
                        {
                            lnLength = lcSrc.Length - lnLen;
                        }
                        // 截取字符串
                        lcSrc = lcSrc.Substring(lnLen, lnLength);
                    }
                    else
                    {
                        lcSrc = "";
                    }
                }
            }
            return lcSrc;
        }
    }
}
