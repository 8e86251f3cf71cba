/*
 * Parses and formats simple comparisons made of a source, an operator and a target. ConvertFrom
 * first rewrites a text with a single "=": a target containing "*" becomes a like, and a target
 * starting with a reserved character supplies the operator itself. It then looks for the first
 * supported operator. ConditionMappingToArrayList splits a mapping into conditions, and the other
 * static methods join conditions back as bracketed mapping text or as parenthesized text joined by
 * " and ". Both TranslateIntoSql overloads return "".
 */
using System;
using System.Collections;
using EldaRo.CalrivexDataQuery;
using EldaRo.ToolCommon.StringModel;

namespace EldaRo.CalrivexBase
{
    public class Condition
    {
        /// <summary>
        /// Cache filled on the first call to GetSupportedOps and shared by every later call.
        /// </summary>
        private static ArrayList _supportedOps;
        public string Op;
        public string Source;
        public string Target;

        /// <summary>
        /// A character in this set at the start of the text after "=" is taken as part of the
        /// operator.
        /// </summary>
        public String ReservedChars => "<>=*";

        public Condition(string pcSource, string pcOp, string pcTarget)
        {
            Source = pcSource;
            Op = pcOp;
            Target = pcTarget;
        }

        public static Condition ConvertFrom(string pcString)
        {
            var loResult = new Condition("", "", "");
            var loArray = GetSupportedOps();

            //若没有<>=这三符号却有其他字符时，如h000101，按=条件处理 20170221
            var laStrings = StringHelper.StrToArrayEx(pcString, "=");
            // Only a split into exactly two parts is rewritten. Examples: "a=*x" becomes "a like
            // *x", "a=>5" becomes "a>5", and "a>=5" splits as "a>" and "5" and is rebuilt
            // unchanged.
            if (laStrings.Length == 2)
            {
                var lsStr2 = laStrings.GetValue(1).ToString();
                if (lsStr2.IndexOf('*') >= 0)
                {
                    pcString = laStrings.GetValue(0) + " like " + lsStr2;
                }
                else
                {
                    var lsFirstChar = ' ';
                    if (lsStr2.Length > 0) lsFirstChar = lsStr2[0];
                    // An empty target leaves the space, which is not reserved, so "a=" stays "a=".
                    if (loResult.ReservedChars.IndexOf(lsFirstChar) < 0)
                        pcString = laStrings.GetValue(0) + "=" + lsStr2;
                    else
                        pcString = laStrings.GetValue(0) + laStrings.GetValue(1).ToString();
                }
            }

            // Order matters: ">=", "<=" and "!=" come before "=", ">" and "<". Otherwise "a>=5"
            // would match "=" and give the source "a>".
            foreach (CalrivexIdName loCalrivexIdName in loArray)
            {
                var lsOp = loCalrivexIdName.Id;
                var idx = pcString.IndexOf(lsOp, StringComparison.Ordinal);
                // An operator at position 0 has no source and is skipped. If nothing matches,
                // Source and Op stay "", and ConditionMappingToArrayList drops the result.
                if (idx > 0)
                {
                    loResult.Source = pcString.Substring(0, idx).Trim();
                    loResult.Op = lsOp;
                    // An operator at the end of the text leaves Target as "".
                    if (pcString.Length > idx + lsOp.Length)
                        loResult.Target = pcString.Substring(idx + lsOp.Length).Trim();
                    return loResult;
                }
            }

            return loResult;
        }

        public static ArrayList GetSupportedOps()
        {
            var loResult = _supportedOps;
            if (loResult == null)
            {
                loResult = new ArrayList();
                loResult.Add(new CalrivexIdName(">=", "GreaterEqual"));
                loResult.Add(new CalrivexIdName("<=", "SmallerEqual"));
                loResult.Add(new CalrivexIdName("!=", "Not Equal"));
                loResult.Add(new CalrivexIdName("=", "Equal"));
                loResult.Add(new CalrivexIdName(">", "Greater"));
                loResult.Add(new CalrivexIdName("<", "Smaller"));
                loResult.Add(new CalrivexIdName(" like ", "Like"));
                _supportedOps = loResult;
            }
            return loResult;
        }

        public string ToMappingString()
        {
            // Op is " like " after parsing and may be "like" when built directly, so it is trimmed.
            if (Op.Trim() == "like" && Target.IndexOf('*') < 0)
                return "[" + Source + "]=[*" + Target + "*]";
            // Examples: "a=5" and "a like x*" give "[a]=[5]" and "[a]=[x*]". A target "x" with
            // like gives "[a]=[*x*]", and ">=" with "5" gives "[a]=[>=5]".
            if (Op == "=" || (Op.Trim() == "like" && Target.IndexOf('*') >= 0))
                return "[" + Source + "]=[" + Target + "]";
            return "[" + Source + "]=[" + Op + Target + "]";
        }

        public override string ToString()
        {
            return Source + Op + Target;
        }

        public string TranslateIntoSql(string pcTableId, int piConnectionId)
        {
            return "";
        }
        public string TranslateIntoSql(string pcTableId, string pcServerType)
        {
            return "";
        }

        public static string ConditionMappingListToMappingString(ArrayList poMappings)
        {
            var lcResult = "";
            foreach (Condition loMapping in poMappings)
                if (loMapping.Source != "")
                    lcResult = StringHelper.AddStr(lcResult, loMapping.ToMappingString());
            return lcResult;
        }

        public static ArrayList ConditionMappingToArrayList(string pcMapping)
        {
            var loResult = new ArrayList();
            // The text is split on " and " only when it occurs after position 0, and otherwise on
            // commas. A mapping using both keeps its commas inside the " and " parts.
            var laArray = pcMapping.IndexOf(" and ", StringComparison.Ordinal) > 0
                ? StringHelper.StrToArrayEx(pcMapping, " and ")
                : StringHelper.StrToArray(pcMapping, ",");
            foreach (string lsCondition in laArray)
            {
                var loCondition = ConvertFrom(lsCondition);
                if (loCondition.Source != "" && loCondition.Op != "") loResult.Add(loCondition);
            }
            return loResult;
        }

        /// <summary>
        /// Example: "a=1,b&gt;2" gives "(a=1) and (b&gt;2)". A like condition is written as "a like
        /// x".
        /// </summary>
        public static string ConditionMappingToConditionString(string pcMapping)
        {
            var lcResult = "";
            foreach (Condition loCondition in ConditionMappingToArrayList(pcMapping))
            {
                if (loCondition.Source != "")
                {
                    var lcCondition = loCondition.ToString();
                    if (lcCondition != "")
                        lcResult = lcResult + (lcResult == "" ? "" : " and ") + "(" + lcCondition + ")";
                }
            }
            return lcResult;
        }
    }
}
