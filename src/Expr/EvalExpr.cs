/*
 * Parses and evaluates small formula strings. GetNextElement cuts text into values, variables,
 * quoted strings, operators, parenthesized groups and function calls, and Parse builds these into
 * a tree of ExprObject nodes. CollapseSyntaxTree then regroups each level by operator level, so
 * tighter operators sit in nested Expression nodes. Variable nodes are filled from a Hashtable of
 * CalrivexRtVariable values before Evaluate reduces functions and groups bottom-up and folds each
 * level left to right through ExprOperator.Calculate. Operators and loaded functions are cached in
 * static collections built on first use, and text-level helpers replace @ and @@ names and do date
 * arithmetic.
 */
using EldaRo.ExprFunctions;
using EldaRo.CalrivexBase;
using EldaRo.ToolCommon.StringModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace EldaRo.Expr
{
    public class EvalExpr
    {
        /// <summary>
        /// Each pattern is unanchored; callers accept a type only when the match starts at index 0
        /// and covers the whole trimmed text, so "12/31/2024 5:00:00 PM" is a Date but "x
        /// 12/31/2024" is not.
        /// </summary>
        private static Regex _RegexDate = new Regex("[0-9]{1,2}/[0-9]{1,2}/[0-9]{2,4}( [0-9]{1,2}:[0-9]{1,2}:[0-9]{1,2}[ ]*(AM|PM)?)?", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        /// <summary>
        /// A count followed by d, m or y, case ignored, such as "3m"; AddDays applies such offsets.
        /// </summary>
        private static Regex _RegexDateAdd = new Regex("[0-9]+(d|m|y)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        /// <summary>
        /// Requires a dot. It is tried before _RegexInt, so "2.5" is Decimal while "25" falls
        /// through to Integer.
        /// </summary>
        private static Regex _RegexDecimal = new Regex(@"-?[0-9]*\.[0-9]*", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        private static Regex _RegexInt = new Regex(@"-?[0-9]+", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        private static Regex _RegexVariable = new Regex(@"[_@a-zA-Z][_@a-zA-Z0-9.$]*", System.Text.RegularExpressions.RegexOptions.IgnoreCase);


        /// <summary>
        /// Cache of CalrivexFunction objects looked up by the UAndT form of the function name,
        /// filled by EvaluateFunction the first time each name is called.
        /// </summary>
        private static IdCollection _functions;
        /// <summary>
        /// Backing field for Operators, built once on first read.
        /// </summary>
        private static IdCollection _operators;

        /// <summary>
        /// Reduces a parsed node to its result text. A leaf returns its own Expr. Otherwise every
        /// function and group child is first reduced to a Value, then the children are folded left
        /// to right: the first operand starts the result, and each operator combines it with the
        /// node right after it, which is then skipped. Precedence is already settled by
        /// CollapseSyntaxTree, so "1 + 2 * 3" arrives as [1, +, (2 * 3)], the group becomes 6 and
        /// the fold computes Calculate(1, 6).
        /// </summary>
        public static string Evaluate(ExprObject exprObj)
        {
            string retValue = "";
            if (exprObj.ChildCount == 0)
            {
                return exprObj.Expr;
            }

            EvaluateAllChildren(exprObj);
            ExprObject oResult = null;
            for (int i = 0; i < exprObj.ChildCount; i++)
            {
                ExprObject eachNode = exprObj.GetChild(i);
                if (eachNode.IsOperator)
                {
                    ExprOperator oOperator = eachNode.GetOperator();
                    // GetChild returns null past the end, so a trailing operator with nothing on
                    // its right adds nothing to the result.
                    ExprObject oRightNode = exprObj.GetChild(i + 1);
                    if (oRightNode != null)
                    {
                        // For a leading operator oResult is still null and is passed to Calculate
                        // as the left side.
                        oResult = oOperator.Calculate(oResult, oRightNode);
                        i += 1;
                    }
                }
                else
                {
                    // Once a result exists, a further operand not taken by an operator does not
                    // replace it.
                    if (oResult == null)
                    {
                        oResult = eachNode;
                    }
                }
            }
            // With no operand at all the result is the empty string.
            if (oResult != null)
            {
                retValue = oResult.Expr;
            }
            return retValue;
        }

        public static string Evaluate(string exprStr)
        {
            // With no variables, no node is replaced.
            return Evaluate(exprStr, new Hashtable());
        }

        /// <summary>
        /// Any parse or evaluation exception is swallowed, and the input text is then returned as
        /// it was.
        /// </summary>
        public static string Evaluate(string exprStr, Hashtable variableValueDic)
        {
            // The formula is parsed first and values go into its variable nodes, so a value
            // holding operators or quotes stays one value.
            string retValue = exprStr;
            try
            {
                ExprObject oExpr = new ExprObject(exprStr, ExprElements.Expression);
                // In throwing mode Parse either returns true or throws into the catch below.
                if (EvalExpr.Parse(oExpr, true))
                {
                    TransVariable(oExpr, variableValueDic);
                    retValue = EvalExpr.Evaluate(oExpr);
                }
            }
            catch (Exception)
            {
                // ignored
            }
            return retValue;
        }

        /// <summary>
        /// Walks the whole tree and turns each Variable node whose name is in the dictionary into a
        /// Value node holding that variable's string value. Names not found stay Variable nodes
        /// with their names as text.
        /// </summary>
        private static void TransVariable(ExprObject exprObj, Hashtable variableValueDic)
        {
            foreach (ExprObject eachNode in exprObj.ChildNodes)
            {
                string strValue = eachNode.ElementType == ExprElements.Variable ? GetVariableValue(eachNode.Expr, variableValueDic) : null;
                if (strValue != null)
                {
                    eachNode.Expr = strValue;
                    eachNode.ElementType = ExprElements.Value;
                }
                // Recursion reaches variables inside groups and function arguments.
                TransVariable(eachNode, variableValueDic);
            }
        }

        public static ExprElements GetElementType(string expression)
        {
            ExprElements retValue = ExprElements.Value;

            expression = expression.Trim();
            Match match = _RegexVariable.Match(expression);
            if (match.Index == 0 && match.Length == expression.Length)
            {
                retValue = ExprElements.Variable;
            }

            return retValue;
        }

        /// <summary>
        /// Classifies raw text in a fixed order: the words TRUE or FALSE in UAndT form, a name, a
        /// decimal, an integer, a date offset, a date, and String for anything else. The order
        /// matters: "1.5" is Decimal before Integer is tried, and "5d" cannot be a name because
        /// names never start with a digit, so it reaches DateAdd.
        /// </summary>
        public static ExprTypes GetExprTypes(string expression)
        {
            ExprTypes retValue = ExprTypes.String;


            expression = expression.Trim();

            if (StringHelper.UAndT(expression) == "TRUE" ||
                StringHelper.UAndT(expression) == "FALSE")
            {
                return ExprTypes.Bool;
            }


            Match match = _RegexVariable.Match(expression);
            if (match.Index == 0 && match.Length == expression.Length)
            {
                return ExprTypes.Variable;
            }

            match = _RegexDecimal.Match(expression);
            if (match.Index == 0 && match.Length == expression.Length)
            {
                return ExprTypes.Decimal;
            }
            
            match = _RegexInt.Match(expression);
            if (match.Index == 0 && match.Length == expression.Length)
            {
                retValue = ExprTypes.Integer;
                return retValue;
            }

            match = _RegexDateAdd.Match(expression);
            if (match.Index == 0 && match.Length == expression.Length)
            {
                return ExprTypes.DateAdd;
            }

            match = _RegexDate.Match(expression);
            if (match.Index == 0 && match.Length == expression.Length)
            {
                retValue = ExprTypes.Date;
            }
    
            return retValue;
        }

        /// <summary>
        /// Works like the string overload, but a node typed String stays String whatever its text.
        /// There is no name check, so a word such as "abc" is String here, and text that is empty
        /// after trimming is String too.
        /// </summary>
        public static ExprTypes GetExprTypes(ExprObject exprObj)
        {
            ExprTypes retValue = ExprTypes.String;

            if (exprObj.ElementType != ExprElements.String)
            {
                string expression = exprObj.Expr.Trim();
                
                if (StringHelper.UAndT(expression) == "TRUE" ||
                    StringHelper.UAndT(expression) == "FALSE")
                {
                    retValue = ExprTypes.Bool;
                    // Clearing the text makes the next check return Bool without trying the number
                    // and date patterns.
                    expression = "";
                }

                if (expression == "")
                {
                    return retValue;
                }

                Match match = _RegexDecimal.Match(expression);
                if (match.Index == 0 && match.Length == expression.Length)
                {
                    return ExprTypes.Decimal;
                }

                match = _RegexInt.Match(expression);
                if (match.Index == 0 && match.Length == expression.Length)
                {
                    return ExprTypes.Integer;
                }

                match = _RegexDateAdd.Match(expression);
                if (match.Index == 0 && match.Length == expression.Length)
                {
                    return ExprTypes.DateAdd;
                }

                match = _RegexDate.Match(expression);
                if (match.Index == 0 && match.Length == expression.Length)
                {
                    retValue = ExprTypes.Date;
                }
            }
            return retValue;
        }

        /// <summary>
        /// Builds the first day of the following month and steps back one day, and December rolls
        /// into January of the next year. For any date in February 2024 the result is 29 Feb 2024
        /// at midnight, since the time of day is not kept.
        /// </summary>
        public static DateTime GetLastDayOfMonth(DateTime datetime)
        {
            int yy = datetime.Year;
            int mm = datetime.Month + 1;
            if (mm > 12)
            {
                yy = yy + 1;
                mm = 1;
            }
            int dd = 1;
            return new DateTime(yy, mm, dd) - (new TimeSpan(1, 0, 0, 0));
        }

        /// <summary>
        /// Applies a DateAdd offset such as "10d", "3m" or "2y". The text after UAndT is searched
        /// for "D" first, then "M"; any other text is handled as years. The count num comes from
        /// StringHelper.ValI of the same text.
        /// </summary>
        public static DateTime AddDays(DateTime datetime, string toAdd)
        {
            DateTime retValue = datetime;

            toAdd = StringHelper.UAndT(toAdd);
            int num = StringHelper.ValI(toAdd);
            if (toAdd.IndexOf("D", StringComparison.Ordinal) >= 0)
            {
                // Adding a TimeSpan keeps the time of day.
                retValue += new TimeSpan(num, 0, 0, 0);
                return retValue;
            }

            int yy;
            int mm = datetime.Month;
            int dd = datetime.Day;
            if (toAdd.IndexOf("M", StringComparison.Ordinal) >= 0)
            {
                // Months are counted from year 0, so the carry into years is one division. For 30
                // Nov 2023 with num 3: 2023*12 + 10 + 3 = 24289, yy = 2024, mm = 24289 - 24288 + 1
                // = 2.
                int mmtotal = datetime.Year * 12 + datetime.Month - 1 + num;
                yy = mmtotal / 12;
                mm = mmtotal - yy * 12 + 1;
            }
            else
            {
                yy = datetime.Year + num;
            }
            // The day is clamped to the target month's length, so the case above gives 29 Feb
            // 2024, and 29 Feb 2024 plus one year gives 28 Feb 2025.
            DateTime dt2 = EvalExpr.GetLastDayOfMonth(new DateTime(yy, mm, 1));
            if (dt2.Day < dd)
            {
                dd = dt2.Day;
            }

            // Unlike GetLastDayOfMonth, this keeps the time of day.
            return new DateTime(yy, mm, dd, datetime.Hour, datetime.Minute, datetime.Second, datetime.Millisecond);
        }

        /// <summary>
        /// Replaces names in plain text rather than in a parsed tree. Each @ and @@ name found in
        /// the string is looked up and replaced by its value when the dictionary has it; unknown
        /// names stay in the text.
        /// </summary>
        public static string TransVariable(string exprStr, Hashtable variableValueDic)
        {
            string retValue = exprStr;
            // For "@@x" the scans find "@", "@x" and "@@x". ReplaceVariable's boundary check keeps
            // "@x" from matching inside "@@x".
            ArrayList arrVariable = GetVariablesInString(exprStr);
            if (arrVariable != null)
            {
                foreach (string eachVariable in arrVariable)
                {
                    string strValue = GetVariableValue(eachVariable, variableValueDic);
                    if (strValue != null)
                    {
                        retValue = ReplaceVariable(retValue, eachVariable, strValue);
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// Only "@@" globals are replaced. Unlike TransVariable, an unknown global is replaced
        /// with a null value, which removes it from the text.
        /// </summary>
        public static string TransGlobalVariable(string exprStr, Hashtable variableValueDic)
        {
            string retValue = exprStr;
            ArrayList arrVariable = GetStringVariables(exprStr, "@@");
            if (arrVariable != null)
            {
                foreach (string eachVariable in arrVariable)
                {
                    string strValue = GetVariableValue(eachVariable, variableValueDic);
                    retValue = ReplaceVariable(retValue, eachVariable, strValue);
                }
            }
            return retValue;
        }

        /// <summary>
        /// Replaces whole names only, so "@a" leaves "@ab" and "@@a" alone.
        /// </summary>
        private static string ReplaceVariable(string exprStr, string variable, string value)
        {
            // The lookbehind rejects a match preceded by a name character or @, and the lookahead
            // rejects one followed by a name character. Passing the value through a MatchEvaluator
            // keeps any $ in it literal instead of being read as a substitution.
            return Regex.Replace(exprStr, "(?<![_@a-zA-Z0-9])" + Regex.Escape(variable) + "(?![_a-zA-Z0-9])", m => value);
        }

        /// <summary>
        /// Post-order pass: a node's children are reduced before the node itself, so function
        /// arguments and nested groups are already Values when EvaluateFunction or Evaluate sees
        /// them. Each Function or Expression node takes its result as Expr and becomes a Value,
        /// while Variable, String and Value nodes are left as they are.
        /// </summary>
        private static void EvaluateAllChildren(ExprObject exprObj)
        {
            if (exprObj != null)
            {
                for (int i = 0; i < exprObj.ChildCount; i++)
                {
                    ExprObject eachNode = exprObj.GetChild(i);
                    EvaluateAllChildren(eachNode);
                    if (eachNode != null)
                    {
                        string result = null;
                        switch (eachNode.ElementType)
                        {
                            case ExprElements.Function:
                                result = EvaluateFunction(eachNode);
                                break;
                            case ExprElements.Expression:
                                result = Evaluate(eachNode);
                                break;
                            default:
                                break;
                        }
                        if (result != null)
                        {
                            eachNode.Expr = result;
                            eachNode.ElementType = ExprElements.Value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks the function up by the UAndT form of the node's Expr, which holds the function
        /// name while the node's children hold the parsed arguments. On a cache miss the function
        /// is loaded with CalrivexFunction.LoadById and cached, and a name that cannot be loaded
        /// yields the empty string.
        /// </summary>
        public static string EvaluateFunction(ExprObject exprObj)
        {
            string retValue = "";
            string functionIdentifier = StringHelper.UAndT(exprObj.Expr);

            if (_functions == null)
            {
                _functions = new IdCollection();
            }

            CalrivexFunction oFunction = (CalrivexFunction)_functions[functionIdentifier];

            if (oFunction == null)
            {
                oFunction = CalrivexFunction.LoadById(functionIdentifier);
                if (oFunction != null)
                {
                    _functions.Add(oFunction);
                }
            }

            if (oFunction != null)
            {
                retValue = oFunction.InvokeFunction(exprObj);
            }

            return retValue;
        }

        private static bool IsStartingParent(char pcChar)
        {
            return pcChar == '(';
        }

        private static bool IsStartingQuote(char pcChar)
        {
            return pcChar == '"' || pcChar == '\'';
        }

        /// <summary>
        /// Returns the index within pcString of the first pcQuote not preceded by a backslash, or
        /// -1 when there is none. A backslash skips the next character only when that character is
        /// a quote of either kind. With pcQuote '"' and the text ab\"c"d, the escaped quote at 3 is
        /// skipped and 5 is returned.
        /// </summary>
        private static int GetStaticString(string pcString, char pcQuote)
        {
            int len = pcString.Length;
            for (int i = 0; i < len; i++)
            {
                char curChar = pcString[i];
                if (curChar == pcQuote)
                {
                    return i;
                }
                if (curChar == '\\' && i < len - 1)
                {
                    // skip an escaped quote
                    char nextChar = pcString[i + 1];
                    if (nextChar == '"' || nextChar == '\'')
                    {
                        i += 1;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Expects the text just after an opening '(' and returns the position of a ')' met at
        /// depth zero, which for balanced text is the matching one, or -1. count tracks nested
        /// pairs, and quoted spans are jumped over with GetStaticString so parentheses inside
        /// strings are ignored; for "a, (b) )" the result is 7.
        /// </summary>
        private static int GetClosingParenthesis(string pcString)
        {
            int retValue = -1;
            int len = pcString.Length;
            int count = 0;

            for (int i = 0; i < len; i++)
            {
                char curChar = pcString[i];
                if (curChar == '"' || curChar == '\'')
                {
                    // skip until closing quote
                    if (i < len - 1)
                    {
                        int closingQIndex = GetStaticString(pcString.Substring(i + 1), curChar);
                        if (closingQIndex >= 0)
                        {
                            // This lands on the closing quote, and the loop's increment then moves
                            // past it.
                            i += closingQIndex + 1;
                        }
                    }
                }

                if (curChar == '(')
                {
                    count += 1;
                }
                else if (curChar == ')')
                {
                    if (count == 0)
                    {
                        retValue = i;
                    }
                    else
                    {
                        count -= 1;
                    }
                }
            }
            return retValue;
        }

        public static ArrayList GetVariablesInString(string pcString)
        {
            ArrayList retValue = GetStringVariables(pcString) ?? new ArrayList();
            ArrayList t = GetStringVariables(pcString, "@@") ?? new ArrayList();
            retValue.AddRange(t);
            return retValue;
        }

        public static ArrayList GetStringVariables(string pcString, string variableHeader = "@")
        {
            int p;
            ArrayList args = new ArrayList();
            int pos = pcString.IndexOf(variableHeader, StringComparison.Ordinal);
            while (pos >= 0)
            {
                string variable = variableHeader;
                for (p = pos + variableHeader.Length; p < pcString.Length; p++)
                {
                    char curChar = pcString[p];
                    if (!((curChar >= 'a' && curChar <= 'z') || (curChar >= 'A' && curChar <= 'Z') || (curChar >= '0' && curChar <= '9') || curChar == '_'))
                    {
                        break;
                    }
                    variable = variable + curChar;
                }
                StringHelper.InsertIdentifier(args, variable);
                pos = pcString.IndexOf(variableHeader, p, StringComparison.Ordinal);
            }
            return args;
        }


        /// <summary>
        /// Returns null when no key matches, and the text and tree replacers use that to leave the
        /// name in place.
        /// </summary>
        public static string GetVariableValue(string pcVariable, Hashtable variableValueDic)
        {
            string idStr = StringHelper.UAndT(pcVariable);
            // Linear scan with upper-cased keys so lookups ignore case and whitespace; each value
            // must be a CalrivexRtVariable or the cast throws.
            foreach (DictionaryEntry de in variableValueDic)
            {
                if (StringHelper.UAndT(de.Key) == idStr)
                {
                    return ((CalrivexRtVariable)de.Value).GetStringValue();
                }
            }
            return null;
        }

        /// <summary>
        /// Returns false only when plThrowException is false and parsing threw. With true it either
        /// returns true or rethrows.
        /// </summary>
        public static bool Parse(ExprObject exprObj, bool plThrowException)
        {
            bool retValue = true;
            try
            {
                EvalExpr.Parse(exprObj, null);
            }
            catch (Exception)
            {
                if (plThrowException)
                {
                    throw;
                }
                retValue = false;
            }
            return retValue;
        }

        /// <summary>
        /// Parses text into children of exprObj, using the node's own Expr when pcExpression is
        /// null. Text that is wholly a bool, number, date or name becomes one child. Otherwise
        /// tokens are taken from the front until the text is used up, and a minus sign after
        /// nothing or after an operator is held as the sign of the next token. The flat child list
        /// is then regrouped by CollapseSyntaxTree.
        /// </summary>
        private static void Parse(ExprObject exprObj, string pcExpression = null)
        {
            string exprStr = (pcExpression ?? exprObj.Expr)?.Trim() ?? "";
            pcExpression = exprStr;

            ExprTypes exprType = EvalExpr.GetExprTypes(pcExpression);
            switch (exprType)
            {
                case ExprTypes.Integer:
                case ExprTypes.Decimal:
                case ExprTypes.Date:
                case ExprTypes.Bool:
                    exprObj.AddChild(new ExprObject(pcExpression, ExprElements.Value));
                    return;
                case ExprTypes.Variable:
                    exprObj.AddChild(new ExprObject(pcExpression, ExprElements.Variable));
                    return;
            }

            ExprObject oLastElement = null;
            string negativeSymbol = "";
            // GetNextElement either returns a token with pcExpression cut to the unread rest or
            // empties pcExpression, so this loop always ends.
            while (pcExpression != "")
            {
                ExprObject eachElement = GetNextElement(ref pcExpression);
                if ((eachElement != null))
                {
                    // A quoted "-" is a String token and is never taken as a sign. In "3 - -5" the
                    // first "-" follows the Value 3 and stays an operator, while the second
                    // follows that operator and becomes the sign of 5.
                    if (eachElement.ElementType != ExprElements.String && eachElement.Expr == "-")
                    {
                        if (oLastElement == null || oLastElement.IsOperator)
                        {
                            negativeSymbol = "-";
                            continue;
                        }
                    }
                    if (negativeSymbol != "" && eachElement.ElementType != ExprElements.Value && eachElement.ElementType != ExprElements.String)
                    {
                        // A signed group, function or variable becomes "0 - element", so the sign
                        // outlasts the reduction of the element to its value.
                        ExprObject negated = new ExprObject(negativeSymbol + eachElement.Expr, ExprElements.Expression);
                        negated.AddChild(new ExprObject("0", ExprElements.Value));
                        negated.AddChild(new ExprObject("-", ExprElements.Operator));
                        negated.AddChild(eachElement);
                        eachElement = negated;
                    }
                    else
                    {
                        // A sign before a number is prefixed as text, so "-5" stays one value.
                        eachElement.Expr = negativeSymbol + eachElement.Expr;
                    }
                    exprObj.AddChild(eachElement);
                    negativeSymbol = "";
                    oLastElement = eachElement;
                }
            }
            EvalExpr.CollapseSyntaxTree(exprObj);
        }

        /// <summary>
        /// Reads one token from the front of pcString and leaves pcString holding the rest. A '('
        /// after accumulated text opens a function call named by that text, a '(' alone opens a
        /// group, and a quote opens a string literal. Otherwise characters accumulate until an
        /// operator symbol or the last character ends the operand. An operand that ends at an
        /// operator is returned without consuming the operator, which the next call reads.
        /// </summary>
        private static ExprObject GetNextElement(ref string pcString)
        {
            ExprObject curExprObject = null;
            string elementStr = "";
            bool elementFound = false;

            int len = pcString.Length;
            for (int i = 0; i < len; i++)
            {
                char curChar = pcString[i];
                string remainingQString = "";
                if (i < len - 1)
                {
                    remainingQString = pcString.Substring(i + 1);
                }

                if (EvalExpr.IsStartingParent(curChar))
                {
                    // it's starting of a parenthesis.
                    int closingPos = EvalExpr.GetClosingParenthesis(remainingQString);
                    if (closingPos < 0)
                    {
                        throw new Exception("No ending parenthesis.");
                    }
                    if (elementStr != "")
                    {
                        // Function.
                        string fSubstr = pcString.Substring(i + 1, closingPos);
                        curExprObject = new ExprObject(elementStr, ExprElements.Function);
                        if (fSubstr != "")
                        {
                            // Arguments are parsed into the function node's children; an empty
                            // argument list leaves the node childless.
                            EvalExpr.Parse(curExprObject, fSubstr);
                            EvalExpr.CollapseFunctionCall(curExprObject);
                        }
                    }
                    else
                    {
                        // Expression, e.g. (89+234).
                        curExprObject = new ExprObject(pcString.Substring(i + 1, closingPos), ExprElements.Expression);
                        EvalExpr.Parse(curExprObject, curExprObject.Expr);
                    }

                    // closingPos counts from i + 1, so this puts i on the character after ')'. In
                    // "(1+2)*3", closingPos is 3 and i becomes 5, which leaves "*3".
                    i += closingPos + 2;
                    elementFound = true;
                }
                else if (EvalExpr.IsStartingQuote(curChar))
                {
                    if (elementStr != "")
                    {
                        // A quote right after operand text, as in abc"x", is rejected.
                        throw new Exception("Operand required.");
                    }

                    // Static string, e.g. "test string".
                    int closingPos = EvalExpr.GetStaticString(remainingQString, curChar);
                    if (closingPos < 0)
                    {
                        throw new Exception("No ending quote.");
                    }
                    // The literal's text excludes the quotes, and its backslashes stay in it.
                    curExprObject = new ExprObject(pcString.Substring(i + 1, closingPos), ExprElements.String);
                    i += closingPos + 2;
                    elementFound = true;
                }
                else
                {
                    // The first operator whose IsSymbolMatched accepts the text from this
                    // position.
                    ExprOperator oOperator = EvalExpr.GetOperator(pcString.Substring(i));
                    bool appendChar = true;
                    if (i == len - 1)
                    {
                        // At the last character the rest is emptied up front, so nothing is left
                        // for a later call.
                        pcString = "";
                    }
                    if (oOperator != null)
                    {
                        if (elementStr != "")
                        {
                            // When the accumulated text classifies as String, the symbol is kept
                            // as part of that text rather than ending it.
                            if (EvalExpr.GetExprTypes(elementStr) == ExprTypes.String)
                            {
                                oOperator = null;
                            }
                        }
                    }
                    if (oOperator != null)
                    {
                        if (elementStr == "")
                        {
                            curExprObject = new ExprObject(oOperator.Id, ExprElements.Operator);
                            // The node stores the operator's Id, while the skip uses the length of
                            // Symbol, which for word operators includes their spaces.
                            i += oOperator.Symbol.Length;
                        }
                        elementFound = true;
                        appendChar = false;
                    }
                    else if (elementStr == "" && curChar == ' ')
                    {
                        appendChar = false;
                    }
                    if (appendChar)
                    {
                        elementStr = elementStr + curChar;
                    }

                    if (elementStr != "")
                    {
                        // An operand is emitted when an operator follows it or the input ends.
                        if (oOperator != null || i == len - 1)
                        {
                            ExprElements eType = EvalExpr.GetElementType(elementStr);
                            curExprObject = new ExprObject(elementStr, eType);
                            elementFound = true;
                        }
                    }
                }
                if (!elementFound)
                {
                    continue;
                }

                if (i < pcString.Length)
                {
                    pcString = pcString.Substring(i);
                    return curExprObject;
                }

                pcString = "";
                return curExprObject;
            }
            return null;
        }

        /// <summary>
        /// Returns the first operator in the enumeration of Operators whose IsSymbolMatched accepts
        /// the text, or null. Order therefore matters where symbols share a start, such as "&gt;="
        /// and "&gt;".
        /// </summary>
        private static ExprOperator GetOperator(string pcString)
        {
            ExprOperator retValue = null;
            foreach (ExprOperator each in Operators)
            {
                if (each.IsSymbolMatched(pcString))
                {
                    retValue = each;
                    break;
                }
            }
            return retValue;
        }

        /// <summary>
        /// Regroups a flat child list by operator level, with higher levels binding tighter. A rise
        /// in level starts a group at the left operand of the operator that raised it. When a lower
        /// level follows, the run from that start to the previous child is wrapped into one
        /// Expression and the whole list is scanned again. At the last child a sentinel built from
        /// currentLevel, the lowest level seen, closes any run still open. For [2, *, 3, +, 1], +
        /// falls below *, so children 0 to 2 become (2 * 3).
        /// </summary>
        private static void CollapseSyntaxTree(ExprObject poExprObject)
        {
            int maxPrevLevel = -1;
            int curStart = -1;

            int currentLevel = 100;
            for (int i = 0; i < poExprObject.ChildCount; i++)
            {
                ExprOperator eachOperator = poExprObject.GetChild(i).GetOperator();

                if (i == poExprObject.ChildCount - 1)
                {
                    eachOperator = new ExprOperator("", "", currentLevel, 0);
                    // Moving i past the end stops the loop after this sentinel.
                    i++;
                }
                if (eachOperator != null)
                {
                    if (currentLevel > eachOperator.Level)
                    {
                        currentLevel = eachOperator.Level;
                    }

                    if (eachOperator.Level > maxPrevLevel)
                    {
                        // Stepping back by LeftOperands puts the operand on the operator's left
                        // into the group.
                        curStart = i - eachOperator.LeftOperands;
                    }
                    else
                    {
                        if (eachOperator.Level < maxPrevLevel)
                        {
                            CollapseSyntaxTree(poExprObject, curStart, i - 1);
                            // After a wrap the indices no longer fit the list, so it is processed
                            // again from the start.
                            EvalExpr.CollapseSyntaxTree(poExprObject);
                        }
                    }
                    maxPrevLevel = eachOperator.Level;
                }
            }
        }

        /// <summary>
        /// Moves children piStart through piEnd, inclusive, into a new Expression node placed at
        /// piStart; removing at piStart each time works because the list shifts left. The group's
        /// Expr is the children's texts joined with spaces after a leading space, such as " 2 * 3",
        /// and evaluation uses the children, not this text. A range of one node is not wrapped.
        /// </summary>
        private static void CollapseSyntaxTree(ExprObject poExprObject, int piStart, int piEnd)
        {
            if (piEnd > piStart)
            {
                ExprObject temp = new ExprObject("", ExprElements.Expression);
                int eLen = piEnd - piStart;
                for (int i = piStart; i <= eLen + piStart; i++)
                {
                    ExprObject curNode = poExprObject.GetChild(piStart);
                    poExprObject.RemoveChildAt(piStart);
                    temp.AddChild(curNode);
                    temp.Expr = temp.Expr + " " + curNode.Expr;
                }
                poExprObject.InsertChildAt(temp, piStart);
            }
        }

        /// <summary>
        /// When a function's arguments hold no ',' operator, all of them are wrapped into one
        /// Expression child so the function gets a single argument. f(1 + 2) gets one group [1, +,
        /// 2], while f(1 + 2, 3) keeps [(1 + 2), ',', 3] as its children.
        /// </summary>
        private static void CollapseFunctionCall(ExprObject poExprObject)
        {
            if (poExprObject.ChildCount > 1)
            {
                bool moreThanOneArguments = false;
                foreach (ExprObject each in poExprObject.ChildNodes)
                {
                    if (each.IsOperator && each.Expr.Trim() == ",")
                    {
                        moreThanOneArguments = true;
                        break;
                    }
                }
                if (!moreThanOneArguments)
                {
                    ExprObject exprObject = new ExprObject(poExprObject.Expr, ExprElements.Expression);
                    foreach (ExprObject eachNode in poExprObject.ChildNodes)
                    {
                        exprObject.AddChild(eachNode);
                    }
                    poExprObject.ChildNodes.Clear();
                    poExprObject.AddChild(exprObject);
                }
            }
        }

        /// <summary>
        /// Built once and cached. A higher level binds tighter: *, / and % above + and -, then
        /// comparisons and like, then not and !, then and and or, with ',' lowest so that it
        /// separates whole arguments. Nodes store an operator's Id, which ExprObject.GetOperator
        /// looks up here, while GetNextElement matches and skips by Symbol.
        /// </summary>
        public static IdCollection Operators
        {
            get
            {
                IdCollection retValue = _operators;
                if (retValue == null)
                {
                    retValue = new IdCollection();
                    retValue.Add(new ExprOperator("+", "+", 4, 1));
                    retValue.Add(new ExprOperator("-", "-", 4, 1));
                    retValue.Add(new ExprOperator(",", ",", 0, 0));
                    retValue.Add(new ExprOperator("and", " and ", 1, 1));
                    retValue.Add(new ExprOperator("&&", " && ", 1, 1));
                    retValue.Add(new ExprOperator("or", " or ", 1, 1));
                    retValue.Add(new ExprOperator("||", " || ", 1, 1));
                    retValue.Add(new ExprOperator("not", "not ", 2, 0));
                    retValue.Add(new ExprOperator("!", "! ", 2, 0));
                    retValue.Add(new ExprOperator("!=", "!=", 3, 1));
                    retValue.Add(new ExprOperator("=", "=", 3, 1));
                    retValue.Add(new ExprOperator(">=", ">=", 3, 1));
                    retValue.Add(new ExprOperator(">", ">", 3, 1));
                    retValue.Add(new ExprOperator("<=", "<=", 3, 1));
                    retValue.Add(new ExprOperator("<", "<", 3, 1));
                    retValue.Add(new ExprOperator("like", " like ", 3, 1));
                    retValue.Add(new ExprOperator("*", "*", 5, 1));
                    retValue.Add(new ExprOperator("/", "/", 5, 1));
                    retValue.Add(new ExprOperator("%", "%", 5, 1));

                    _operators = retValue;
                }
                return retValue;
            }
        }
    }
}
