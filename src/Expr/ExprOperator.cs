/*
 * Represents one operator of the expression evaluator and computes its result from two ExprObject
 * operands. The Id string picks the operation in Calculate, while Symbol is the text
 * IsSymbolMatched looks for at the start of the input; Level and LeftOperands are only stored
 * here. Each arithmetic and comparison helper first classifies both operands with
 * EvalExpr.GetExprTypes and then chooses date, integer, decimal or plain-text handling, so the
 * same operator behaves differently by operand type. Every result is a new ExprObject holding
 * text, with truth values written as "TRUE" or "FALSE".
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using EldaRo.CalrivexBase;
using EldaRo.ToolCommon.StringModel;

namespace EldaRo.Expr
{
    public class ExprOperator : ICalrivexId
    {
        public string Id { get; set; }
        public string Symbol { get; }
        public int Level { get; }
        public int LeftOperands { get; }

        public ExprOperator(string pcOperator, string pcSymbol, int piLevel, int piLeftOps)
        {
            Id = pcOperator;
            Symbol = pcSymbol;
            Level = piLevel;
            LeftOperands = piLeftOps;
        }

        /// <summary>
        /// Case-insensitive prefix test: it is true when the input begins with Symbol, e.g. Symbol
        /// "and" matches "AND x&gt;1", and false when the input is shorter than Symbol. A short
        /// symbol such as "&gt;" also matches the start of "&gt;=", and this method does not tell
        /// the two apart.
        /// </summary>
        public bool IsSymbolMatched(string pcString)
        {
            var llMatched = false;
            var lnLen = Symbol.Length;
            if (pcString.Length >= lnLen)
            {
                llMatched = pcString.Substring(0, lnLen).ToUpper() == Symbol.ToUpper();
            }
            return llMatched;
        }

        /// <summary>
        /// Dispatches on Id with exact, case-sensitive matches, so word operators must be the
        /// lowercase "and", "or", "not" or "like"; a null or unlisted Id returns null. Comparison
        /// cases turn the sign from PerformCompare into "TRUE" or "FALSE", and the logical cases
        /// read each operand's text through StrToBool.
        /// </summary>
        public ExprObject Calculate(ExprObject poVar1, ExprObject poVar2)
        {
            ExprObject loRtn = null;
            if (Id != null)
                switch (Id)
                {
                    case "+":
                        loRtn = PerformAdd(poVar1, poVar2);
                        break;
                    case "-":
                        loRtn = PerformSubtract(poVar1, poVar2);
                        break;
                    case "*":
                        loRtn = PerformMultiply(poVar1, poVar2);
                        break;
                    case "/":
                        loRtn = PerformDivision(poVar1, poVar2);
                        break;
                    case "%":
                        loRtn = PerformMod(poVar1, poVar2);
                        break;
                    case ">":
                        loRtn = new ExprObject(PerformCompare(poVar1, poVar2) > 0 ? "TRUE" : "FALSE", ExprElements.Value);
                        break;
                    case ">=":
                        loRtn = new ExprObject(PerformCompare(poVar1, poVar2) >= 0 ? "TRUE" : "FALSE", ExprElements.Value);
                        break;
                    case "<":
                        loRtn = new ExprObject(PerformCompare(poVar1, poVar2) < 0 ? "TRUE" : "FALSE", ExprElements.Value);
                        break;
                    case "<=":
                        loRtn = new ExprObject(PerformCompare(poVar1, poVar2) <= 0 ? "TRUE" : "FALSE", ExprElements.Value);
                        break;
                    case "=":
                        loRtn = new ExprObject(PerformCompare(poVar1, poVar2) == 0 ? "TRUE" : "FALSE", ExprElements.Value);
                        break;
                    case "!=":
                        loRtn = new ExprObject(PerformCompare(poVar1, poVar2) != 0 ? "TRUE" : "FALSE", ExprElements.Value);
                        break;
                    case "and":
                    case "&&":
                        // The C# && operator skips converting the right operand once the left one
                        // is false.
                        loRtn = new ExprObject((poVar1.Expr.StrToBool() && poVar2.Expr.StrToBool()) ? "TRUE" : "FALSE", ExprElements.Value);
                        break;
                    case "or":
                    case "||":
                        // Likewise || skips the right operand once the left one is true.
                        loRtn = new ExprObject((poVar1.Expr.StrToBool() || poVar2.Expr.StrToBool()) ? "TRUE" : "FALSE", ExprElements.Value);
                        break;
                    case "not":
                    case "!":
                        // Unary case: only the right operand, poVar2, is read; poVar1 is ignored.
                        loRtn = new ExprObject(!poVar2.Expr.StrToBool() ? "TRUE" : "FALSE", ExprElements.Value);
                        break;
                    case "like":
                        loRtn = PerformLikeCompare(poVar1, poVar2);
                        break;
                }
            return loRtn;
        }

        /// <summary>
        /// 进行加号运算
        /// </summary>
        /// <param name="poVar1"></param>
        /// <param name="poVar2"></param>
        /// <returns></returns>
        private ExprObject PerformAdd(ExprObject poVar1, ExprObject poVar2)
        {
            ExprObject loRtn;
            var loVt1 = EvalExpr.GetExprTypes(poVar1);
            var loVt2 = EvalExpr.GetExprTypes(poVar2);
            // An offset added to a Date or DateTime goes through EvalExpr.AddDays in either
            // operand order, and the shifted date is written back with DtToStr.
            if (loVt1 == ExprTypes.DateAdd && (loVt2 == ExprTypes.Date || loVt2 == ExprTypes.DateTime))
            {
                loRtn = new ExprObject(EvalExpr.AddDays(poVar2.Expr.StrToDt(), poVar1.Expr).DtToStr(), ExprElements.Value);
            }
            else if ((loVt1 == ExprTypes.Date || loVt1 == ExprTypes.DateTime) && loVt2 == ExprTypes.DateAdd)
            {
                loRtn = new ExprObject(EvalExpr.AddDays(poVar1.Expr.StrToDt(), poVar2.Expr).DtToStr(), ExprElements.Value);
            }
            else if (loVt1 == ExprTypes.Integer && loVt2 == ExprTypes.Integer)
            {
                // Two Integers stay in integer arithmetic through ValI, e.g. 2 + 3 gives "5".
                loRtn = new ExprObject((poVar1.Expr.ValI() + poVar2.Expr.ValI()).ToString(), ExprElements.Value);
            }
            else if (loVt1 == ExprTypes.Decimal && loVt2 == ExprTypes.Decimal ||
                loVt1 == ExprTypes.Decimal && loVt2 == ExprTypes.Integer ||
                loVt1 == ExprTypes.Integer && loVt2 == ExprTypes.Decimal)
            {
                // Any Decimal operand moves both sides to ValD; the invariant culture keeps "." as
                // the separator, so 2 + 1.5 gives "3.5" whatever the machine culture.
                loRtn = new ExprObject((poVar1.Expr.ValD() + poVar2.Expr.ValD()).ToString(CultureInfo.InvariantCulture), ExprElements.Value);
            }
            else
            {
                // Every other pairing, including text or two dates, joins the two texts and marks
                // the result as String, e.g. "ab" + "1" gives "ab1".
                loRtn = new ExprObject(poVar1.Expr + poVar2.Expr, ExprElements.String);
            }
            return loRtn;
        }

        /// <summary>
        /// 进行减号运算
        /// </summary>
        /// <param name="poVar1"></param>
        /// <param name="poVar2"></param>
        /// <returns></returns>
        private ExprObject PerformSubtract(ExprObject poVar1, ExprObject poVar2)
        {
            ExprObject loRtn;
            var loVt1 = EvalExpr.GetExprTypes(poVar1);
            var loVt2 = EvalExpr.GetExprTypes(poVar2);
            // A Date or DateTime minus an offset uses date arithmetic. The offset is negated by
            // prefixing "-", so "3" becomes "-3".
            if ((loVt1 == ExprTypes.Date || loVt1 == ExprTypes.DateTime) && loVt2 == ExprTypes.DateAdd)
            {
                loRtn = new ExprObject(EvalExpr.AddDays(poVar1.Expr.StrToDt(), "-" + poVar2.Expr).DtToStr(), ExprElements.Value);
            }
            else if (loVt1 == ExprTypes.Integer && loVt2 == ExprTypes.Integer)
            {
                // Integer minus Integer stays integral, e.g. 7 - 10 gives "-3".
                loRtn = new ExprObject((poVar1.Expr.ValI() - poVar2.Expr.ValI()).ToString(), ExprElements.Value);
            }
            else if (loVt1 == ExprTypes.Decimal && loVt2 == ExprTypes.Decimal ||
                loVt1 == ExprTypes.Decimal && loVt2 == ExprTypes.Integer ||
                loVt1 == ExprTypes.Integer && loVt2 == ExprTypes.Decimal)
            {
                loRtn = new ExprObject((poVar1.Expr.ValD() - poVar2.Expr.ValD()).ToString(CultureInfo.InvariantCulture), ExprElements.Value);
            }
            else
            {
                // Other pairings, including an offset minus a date, keep the operation as text,
                // e.g. "a" and "b" give "a-b" of kind String.
                loRtn = new ExprObject(poVar1.Expr + "-" + poVar2.Expr, ExprElements.String);
            }
            return loRtn;
        }

        /// <summary>
        /// 进行除法运算
        /// </summary>
        /// <param name="poVar1"></param>
        /// <param name="poVar2"></param>
        /// <returns></returns>
        private ExprObject PerformDivision(ExprObject poVar1, ExprObject poVar2)
        {
            ExprObject loRtn;
            var loVt1 = EvalExpr.GetExprTypes(poVar1);
            var loVt2 = EvalExpr.GetExprTypes(poVar2);
            // Two Integers use C# integer division, which truncates toward zero: 7 / 2 gives "3"
            // and -7 / 2 gives "-3".
            if (loVt1 == ExprTypes.Integer && loVt2 == ExprTypes.Integer)
            {
                var lnVal1 = poVar1.Expr.ValI();
                var lnVal2 = poVar2.Expr.ValI();
                // A zero divisor skips the division, so the dividend comes back unchanged: 7 / 0
                // gives "7". The decimal branch below keeps the same rule.
                if (lnVal2 != 0)
                {
                    lnVal1 = lnVal1 / lnVal2;
                }
                loRtn = new ExprObject(lnVal1.ToString(), ExprElements.Value);
            }
            else if (loVt1 == ExprTypes.Decimal && loVt2 == ExprTypes.Decimal ||
                loVt1 == ExprTypes.Decimal && loVt2 == ExprTypes.Integer ||
                loVt1 == ExprTypes.Integer && loVt2 == ExprTypes.Decimal)
            {
                var lnVal1 = poVar1.Expr.ValD();
                var lnVal2 = poVar2.Expr.ValD();
                if (lnVal2 != 0)
                {
                    lnVal1 = lnVal1 / lnVal2;
                }
                loRtn = new ExprObject(lnVal1.ToString(CultureInfo.InvariantCulture), ExprElements.Value);
            }
            else
            {
                // Non-numeric pairings keep the expression as text, e.g. "a/b".
                loRtn = new ExprObject(poVar1.Expr + "/" + poVar2.Expr, ExprElements.String);
            }
            return loRtn;
        }

        /// <summary>
        /// 进行取余运算
        /// </summary>
        /// <param name="poVar1"></param>
        /// <param name="poVar2"></param>
        /// <returns></returns>
        private ExprObject PerformMod(ExprObject poVar1, ExprObject poVar2)
        {
            // Both operands go straight to ValI with no type check, so decimal or text operands
            // are first reduced by ValI. C# % takes the sign of the dividend: 7 % 3 gives "1" and
            // -7 % 3 gives "-1"; a zero divisor gives "0". The result is tagged String, unlike the
            // other arithmetic results.
            var lnVal1 = poVar1.Expr.ValI();
            var lnVal2 = poVar2.Expr.ValI();
            var lcVal = 0;
            if (lnVal2 != 0)
            {
                lcVal = lnVal1 % lnVal2;
            }
            return new ExprObject(lcVal.ToString(), ExprElements.String);
        }

        /// <summary>
        /// 进行乘法运算
        /// </summary>
        /// <param name="poVar1"></param>
        /// <param name="poVar2"></param>
        /// <returns></returns>
        private ExprObject PerformMultiply(ExprObject poVar1, ExprObject poVar2)
        {
            ExprObject loRtn;
            var loVt1 = EvalExpr.GetExprTypes(poVar1);
            var loVt2 = EvalExpr.GetExprTypes(poVar2);
            // Integer times Integer uses the ValI values, e.g. 4 * 3 gives "12"; unlike division
            // there is no zero case to guard, and text operands become "a*b".
            if (loVt1 == ExprTypes.Integer && loVt2 == ExprTypes.Integer)
            {
                var lnVal1 = poVar1.Expr.ValI();
                var lnVal2 = poVar2.Expr.ValI();
                lnVal1 = lnVal1 * lnVal2;
                loRtn = new ExprObject(lnVal1.ToString(), ExprElements.Value);
            }
            else if (loVt1 == ExprTypes.Decimal && loVt2 == ExprTypes.Decimal ||
                loVt1 == ExprTypes.Decimal && loVt2 == ExprTypes.Integer ||
                loVt1 == ExprTypes.Integer && loVt2 == ExprTypes.Decimal)
            {
                var lnVal1 = poVar1.Expr.ValD();
                var lnVal2 = poVar2.Expr.ValD();
                lnVal1 = lnVal1 * lnVal2;
                loRtn = new ExprObject(lnVal1.ToString(CultureInfo.InvariantCulture), ExprElements.Value);
            }
            else
            {
                loRtn = new ExprObject(poVar1.Expr + "*" + poVar2.Expr, ExprElements.String);
            }
            return loRtn;
        }

        /// <summary>
        /// 比较 poVar1 大于 poVar2, 返回大于0；相等的话返回0，小于的话返回小于0
        /// </summary>
        /// <param name="poVar1"></param>
        /// <param name="poVar2"></param>
        /// <returns></returns>
        private int PerformCompare(ExprObject poVar1, ExprObject poVar2)
        {
            int lnCompareValue;
            ExprTypes loVt1 = EvalExpr.GetExprTypes(poVar1);
            ExprTypes loVt2 = EvalExpr.GetExprTypes(poVar2);
            // Only these three pairings compare as DateTime values; any other pairing with a date,
            // including two DateTime operands, falls through to the text comparison at the end.
            if (loVt1 == ExprTypes.Date && loVt2 == ExprTypes.Date ||
                loVt1 == ExprTypes.Date && loVt2 == ExprTypes.DateTime ||
                loVt1 == ExprTypes.DateTime && loVt2 == ExprTypes.Date)
            {
                lnCompareValue = poVar1.Expr.StrToDt().CompareTo(poVar2.Expr.StrToDt());
            }
            else if (loVt1 == ExprTypes.Decimal && loVt2 == ExprTypes.Decimal ||
                loVt1 == ExprTypes.Decimal && loVt2 == ExprTypes.Integer ||
                loVt1 == ExprTypes.Integer && loVt2 == ExprTypes.Decimal ||
                loVt1 == ExprTypes.Integer && loVt2 == ExprTypes.Integer)
            {
                // Numbers of either kind compare as ValD values, so "10" is greater than "9" here,
                // although as text it sorts before "9".
                lnCompareValue = poVar1.Expr.ValD().CompareTo(poVar2.Expr.ValD());
            }
            else
            {
                // The fallback compares the UAndT results of both texts ordinally, by character
                // code rather than by culture rules.
                lnCompareValue = string.Compare((poVar1.Expr.UAndT()), (poVar2.Expr.UAndT()), StringComparison.Ordinal);
            }
            return lnCompareValue;
        }

        private ExprObject PerformLikeCompare(ExprObject poVar1, ExprObject poVar2)
        {
            string llMatch = "FALSE";
            var lcStr = poVar1.Expr;
            // The pattern is escaped first, so only the wildcards are special: "_" matches one
            // character and "*" matches any run, e.g. "A_C*.txt" becomes "A.C.*\.txt".
            var lcPattern = Regex.Escape(poVar2.Expr.Trim()).Replace("_", ".").Replace(@"\*", ".*");
            // The regex is not anchored, so a match counts only if it starts at index 0 and spans
            // the whole input: "ABC" like "A_C" is TRUE, "ABC" like "B" is FALSE. Only the pattern
            // is trimmed, so spaces around the input must be matched too.
            var match = Regex.Match(lcStr, lcPattern);
            if (match != null && match.Index == 0 && match.Length == lcStr.Length)
            {
                llMatch = "TRUE";
            }
            return new ExprObject(llMatch, ExprElements.Value);
        }
    }
}
