/*
 * Extension helpers for strings, dates and arrays, built largely around a comma-separated format
 * in which items may be wrapped in square brackets. AddStr, AppendToStr, JoinString and
 * GetDelimitedStr produce that format. StrToArrayEx parses it back, treats separators inside a
 * bracket group as part of the item and strips one outer pair of brackets. The mapping methods use
 * both sides to turn id/name pairs into [[id]=[name]] items and back. The other helpers cover
 * padding, lenient number and boolean parsing, random tokens and date formatting.
 */
using EldaRo.CalrivexBase;
using EldaRo.CalrivexDataQuery;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace EldaRo.ToolCommon.StringModel
{
    public static class StringHelper
    {
        /// <summary>
        /// Created on the first GetRandom call with a cryptographic seed and reused for every later
        /// call.
        /// </summary>
        private static System.Random _random= null;
        public static bool IsNotEmpty(this string str)
        {
            return !IsEmpty(str);
        }
        /// <summary>
        /// Only null and "" count as empty; a string of spaces does not.
        /// </summary>
        public static bool IsEmpty(this string str)
        {
            return string.IsNullOrEmpty(str);
        }

        /// <summary>
        /// Null becomes "", so the result is never null; ToUpper uses the current culture.
        /// </summary>
        public static string UAndT(this string str)
        {
            if (str == null) str = "";
            return str.ToUpper().Trim();
        }

        /// <summary>
        /// Uses obj.ToString(), so a null obj throws; string arguments bind to the overload above.
        /// </summary>
        public static string UAndT(this object obj)
        {
            return UAndT(obj.ToString());
        }
        /// <summary>
        /// Example: "abc".Sw("/") gives "/abc", while "/abc".Sw("/") is returned unchanged.
        /// </summary>
        public static string Sw(this string str, string startStr)
        {
            if (!str.StartsWith(startStr))
            {
                return startStr + str;
            }
            return str;
        }
        public static string Ew(this string str, string endStr)
        {
            if (!str.EndsWith(endStr))
            {
                return str + endStr;
            }
            return str;
        }
        /// <summary>
        /// charStr must be exactly one character or Convert.ToChar throws. Example: 7.LeftPad(3)
        /// gives "007"; a value already longer than num is never cut.
        /// </summary>
        public static string LeftPad(this int i, int num, string charStr = "0")
        {
            return i.ToString().PadLeft(num, Convert.ToChar(charStr));
        }
        public static string RightPad(this int i, int num, string charStr = "0")
        {
            return i.ToString().PadRight(num, Convert.ToChar(charStr));
        }
        public static string LeftPad(this string s, int num, string charStr = "0")
        {
            return s.PadLeft(num, Convert.ToChar(charStr));
        }
        public static string RightPad(this string s, int num, string charStr = "0")
        {
            return s.PadRight(num, Convert.ToChar(charStr));
        }


        /// <summary>
        /// A count of zero or less gives "".
        /// </summary>
        public static string Replicate(this string str, int count)
        {
            string rStr = "";
            for (int i = 0; i < count; i++)
            {
                rStr = rStr + str;
            }
            return rStr;
        }

        /// <summary>
        /// Removes any trailing characters that appear in removeStr, not the substring itself:
        /// TrimEnd("abcba", "ab") gives "abc".
        /// </summary>
        public static string TrimEnd(string source, string removeStr)
        {
            char[] charArray = removeStr.ToCharArray();
            return source.TrimEnd(charArray);
        }

        public static string SubstringSingle(this string source, string startStr, string endStr)
        {
            // The lookbehind and lookahead leave both markers out of the match, and the lazy
            // any-character class stops at the nearest endStr, even across newlines. Example:
            // "x[ab]y[cd]" with "[" and "]" gives "ab"; no match gives "".
            Regex rg = new Regex("(?<=(" + Regex.Escape(startStr) + "))[.\\s\\S]*?(?=(" + Regex.Escape(endStr) + "))", RegexOptions.Multiline | RegexOptions.Singleline);
            return rg.Match(source).Value;
        }

        public static List<string> SubstringMultiple(this string source, string startStr, string endStr)
        {
            // Returns every match in order; for "x[ab]y[cd]" that is "ab" and "cd".
            Regex rg = new Regex("(?<=(" + Regex.Escape(startStr) + "))[.\\s\\S]*?(?=(" + Regex.Escape(endStr) + "))", RegexOptions.Multiline | RegexOptions.Singleline);
            MatchCollection mc = rg.Matches(source);
            List<string> rStrList = new List<string>();
            foreach (Match item in mc)
            {
                rStrList.Add(item.Value);
            }
            return rStrList;
        }

        public static string GetRandom()
        {
            if (_random == null)
            {
                _random = new Random(GetRandomSeed());
            }
            // Next excludes its upper bound, so the result is "R" followed by a number from
            // 10000000 to 99999998.
            return "R" + _random.Next(10000000, 99999999).ToString();
        }
        public static int GetRandomSeed()
        {
            byte[] bytes = new byte[4];
            using (System.Security.Cryptography.RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
                rng.GetBytes(bytes);
            // The seed may be negative, which Random accepts.
            return BitConverter.ToInt32(bytes, 0);
        }


        /// <summary>
        /// Reverses FormatCode2Xml, but text that already contained ";lt;" or similar before
        /// encoding also decodes to the plain character.
        /// </summary>
        public static string FormatXml2Code(this string str)
        {
            return str.Replace(";amp;", "&").Replace(";lt;", "<").Replace(";gt;", ">");
        }
        public static string FormatCode2Xml(this string str)
        {
            return str.Replace("&", ";amp;").Replace("<", ";lt;").Replace(">", ";gt;");
        }

        /// <summary>
        /// Null source throws at Trim. Examples: "".AddStr("a") gives "[a]", "[a]".AddStr(" b ")
        /// gives "[a],[b]", and "a".AddStr("b") wraps both parts as "[a],[b]". Only the appended
        /// value is trimmed in the empty case's GetDelimitedStr path? No: that path keeps it as is,
        /// while the other two trim it.
        /// </summary>
        public static string AddStr(this string source, object toBeAppended)
        {
            source = source.Trim();
            if (source == "")
            {
                return GetDelimitedStr(toBeAppended);
            }
            else if (source[0] == '[' && source[source.Length - 1] == ']')
            {
                return source + ",[" + toBeAppended.ToString().Trim() + "]";
            }
            else
            {
                return JoinString(source, toBeAppended);
            }
        }
        public static string JoinString(this object first, object second)
        {
            return "[" + first.ToString().Trim() + "],[" + second.ToString().Trim() + "]";
        }
        /// <summary>
        /// An empty array gives just "[first]".
        /// </summary>
        public static string JoinString(this object first, object[] second)
        {
            string rStr = "";
            foreach (var item in second)
            {
                rStr = rStr + ",[" + item.ToString().Trim() + "]";
            }
            return "[" + first.ToString().Trim() + "]" + rStr;
        }
        /// <summary>
        /// The comma is added only once rStr is non-empty, so an empty array gives "" and {a, b}
        /// gives "[a],[b]".
        /// </summary>
        public static string JoinString(this object[] second)
        {
            string rStr = "";
            foreach (var item in second)
            {
                rStr = rStr +(rStr ==""?"":",")+ "[" + item.ToString().Trim() + "]";
            }
            return rStr;
        }
        public static string JoinString(this object first, object second, object poThird)
        {
            // The third item follows ", [" with a space; StrToArrayEx trims each piece, so it
            // still parses into the same items.
            return "[" + first.ToString().Trim() + "],[" + second.ToString().Trim() + "], [" + poThird.ToString().Trim() + "]";
        }
        public static string JoinString(this object first, object second, object poThird, object poFourth)
        {
            return "[" + first.ToString().Trim() + "],[" + second.ToString().Trim() + "], [" + poThird.ToString().Trim() + "], [" + poFourth.ToString().Trim() + "]";
        }

        /// <summary>
        /// Always brackets the new item but leaves the existing source as it is:
        /// "a".AppendToStr("b") gives "a,[b]", and "" gives "[b]".
        /// </summary>
        public static string AppendToStr(this string source, object toBeAppended)
        {
            string appendStr = GetDelimitedStr(toBeAppended);
            source = source.Trim();
            if (source != "")
            {
                appendStr = source + "," + appendStr;
            }
            return appendStr;
        }
        public static int ValI(this string str)
        {
            // The decimal-to-int cast truncates toward zero ("3.9" gives 3, "-2.7" gives -2) and
            // throws OverflowException outside the int range.
            return (int)(str.ValD());
        }
        /// <summary>
        /// Reads the leading number leniently. Spaces and commas are skipped, a sign is kept only
        /// before any other character, one dot is kept, and the first other character stops the
        /// scan. Examples: "1,234.5kg" gives 1234.5, "12-3" gives 12, and "abc", "-" or "+." give
        /// 0.
        /// </summary>
        public static decimal ValD(this string str)
        {
            string appendStr = "";

            foreach (char item in str)
            {
                if (item == ' ' || item == ',')
                {
                    continue;
                }
                else if (item >= '0' && item <= '9')
                {
                    appendStr = appendStr + item;
                }
                else if ((item == '+' || item == '-') && appendStr == "")
                {
                    appendStr = appendStr + item;
                }
                else if ((item == '.') && appendStr.IndexOf(item) < 0)
                {
                    appendStr = appendStr + item;
                }
                else
                {
                    break;
                }
            }
            if (appendStr == "")
            {
                appendStr = "0";
            }
            else if (appendStr == "-")
            {
                appendStr = "-0";
            }
            else if (appendStr.Trim('+', '-', '.') == "")
            {
                appendStr = "0";
            }

            return Convert.ToDecimal(appendStr, System.Globalization.CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Only positive values are true; zero and negatives are false.
        /// </summary>
        public static bool ValB(this int i)
        {
            return (i > 0 ? "1" : "0").StrToBool();
        }
        public static bool ValB(this string str)
        {
            return str.StrToBool();
        }
        /// <summary>
        /// After trimming and upper-casing, TRUE, YES, Y and 1 are true; anything else, including
        /// null, is false.
        /// </summary>
        public static bool StrToBool(this string str)
        {
            bool isTrue = false;
            str = str.UAndT();
            if (str == "TRUE" || str == "YES" || str == "Y" || str == "1")
            {
                isTrue = true;
            }

            return isTrue;
        }

        public static string[] StrToArray(this string str, string separator = ",")
        {
            // The cast holds because StrToArrayEx always builds a string[].
            return (string[])str.StrToArrayEx(separator);
        }
        /// <summary>
        /// Splits on separator but keeps a bracket group that starts before the next separator
        /// whole, counting nested brackets to find its end. Example: "[a,b],c" gives "a,b" and "c".
        /// Null gives an empty array, "a,,b" gives "a", "" and "b", and a trailing separator adds
        /// no empty item.
        /// </summary>
        public static Array StrToArrayEx(this string str, string separator = ",")
        {
            ArrayList arrayList = new ArrayList();
            int separatorLength;
            Array tempArray;
            str = str == null ? "" : str.Trim();
            separatorLength = separator.Length;
            while (str.Length > 0)
            {
                int idx = str.IndexOf(separator, StringComparison.Ordinal);

                int squareBracketsIndex = str.IndexOf("[", StringComparison.Ordinal);
                // When no separator remains, idx is -1, so this test fails and the whole remainder
                // becomes the last item anyway.
                if (squareBracketsIndex >= 0 && squareBracketsIndex < idx)
                {
                    int count = 1;
                    int length = str.Length;
                    int i;
                    for (i = squareBracketsIndex + 1; i < length; ++i)
                    {
                        switch (str[i])
                        {
                            case '[': count++; break;
                            case ']': count--; break;
                        }
                        if (count == 0)
                        {
                            break;
                        }
                    }
                    // If the brackets never close, i reaches the end, the search finds nothing and
                    // the rest of the string is taken as one item.
                    idx = str.IndexOf(separator, i, StringComparison.Ordinal);
                }
                if (idx < 0)
                {
                    idx = str.Length;
                }
                string tempStr = str.Substring(0, idx);

                int tempLength = tempStr.Length;
                // Strips one outer pair only when the piece both starts with '[' and ends with
                // ']', then trims what is inside.
                if (tempLength > 0 && tempStr[0] == '[' && tempStr[tempLength - 1] == ']')
                {
                    tempStr = tempStr.Substring(1, tempLength - 2);
                }

                arrayList.Add(tempStr.Trim());
                str = (idx + separatorLength <= str.Length) ? str.Substring(idx + separatorLength).Trim() : "";
            }

            tempArray = new string[arrayList.Count];
            arrayList.CopyTo(tempArray);
            return tempArray;
        }
        public static string ArrayToStr(this Array paStr, bool delimited = false)
        {
            return ArrayToStr(paStr, ",", delimited);
        }
        public static string ArrayToStr(this Array paStr, string separator, bool delimited = false)
        {
            string str = "";
            // Every element must be a string, or the foreach cast throws.
            foreach (string tempStr in paStr)
            {
                // The separator is skipped while the result is still "", so a leading empty item
                // leaves no separator: {"", "a"} gives "a".
                str = str + (str == "" ? "" : separator) + (delimited ? GetDelimitedStr(tempStr) : tempStr);
            }
            return str;
        }


        /// <summary>
        /// A null obj gives "[]", since string concatenation treats null as empty.
        /// </summary>
        public static string GetDelimitedStr(object obj)
        {
            return "[" + obj + "]";
        }


        /// <summary>
        /// Moves the item at from to position to and shifts the items between by one, working on an
        /// object[] copy so arr is untouched. Examples: {a,b,c,d} from 0 to 2 gives {b,c,a,d}; from
        /// 3 to 1 gives {a,d,b,c}.
        /// </summary>
        public static Array RearrangeArray(this Array arr, int from, int to)
        {
            Array tempArray = new object[arr.Length];
            arr.CopyTo(tempArray, 0);

            object swapItem = tempArray.GetValue(from);
            if (from > to)
            {
                for (int i = from - 1; i >= to; i--)
                {
                    tempArray.SetValue(tempArray.GetValue(i), i + 1);
                }
            }
            else
            {
                for (int i = from + 1; i <= to; i++)
                {
                    tempArray.SetValue(tempArray.GetValue(i), i - 1);
                }
            }
            tempArray.SetValue(swapItem, to);
            return tempArray;
        }
        public static ArrayList ArrayToArrayList(this Array arr)
        {
            ArrayList rArrayList = new ArrayList();
            foreach (var item in arr)
            {
                rArrayList.Add(item);
            }
            return rArrayList;
        }

        /// <summary>
        /// Removes only the first element equal to obj; with no match it returns an unchanged
        /// object[] copy.
        /// </summary>
        public static Array RemoveFromArray(this Array arr, object obj)
        {
            ArrayList tempArrayList = ArrayToArrayList(arr);
            tempArrayList.Remove(obj);
            Array rArray = new object[tempArrayList.Count];
            tempArrayList.CopyTo(rArray);
            return rArray;
        }

        /// <summary>
        /// Inserts pcName before the first item shorter than it, or at the end, which keeps a list
        /// ordered from longest to shortest. If an equal item is found first, nothing is inserted.
        /// Example: inserting "xy" into {abc, ab} gives {abc, ab, xy}.
        /// </summary>
        public static void InsertIdentifier(this ArrayList poArrayList, string pcName)
        {
            int i;
            for (i = 0; i < poArrayList.Count; ++i)
            {
                string ItemStr = poArrayList[i].ToString();
                if (ItemStr == pcName)
                {
                    // Setting i to -1 marks a duplicate, so the check below skips the insert.
                    i = -1;
                    break;
                }
                else if (ItemStr.Length < pcName.Length)
                {
                    break;
                }
            }
            if (i >= 0)
            {
                poArrayList.Insert(i, pcName);
            }
        }

        public static string MappingFromArrayList(this ICollection poArray)
        {
            string rStr = "";
            // Every element must be a CalrivexIdName, or the foreach cast throws.
            foreach (CalrivexIdName mapItem in poArray)
            {
                string tempStr = "[" + mapItem.Id + "]=[" + mapItem.Name + "]";
                // Example: ids 1 and 2 named A and B give "[[1]=[A]],[[2]=[B]]", which
                // MappingToArrayList parses back into the same pairs.
                rStr = AddStr(rStr, tempStr);
            }
            return rStr;
        }
        public static ArrayList MappingToArrayList(this string pcMapping)
        {
            return MappingToArrayList(pcMapping, ",");
        }
        public static ArrayList MappingToArrayList(this string pcMapping, string pcSeparator)
        {
            ArrayList rArrayList = new ArrayList();
            // Each item is split on "=" with the same bracket rules, so "[1]=[A]" gives "1" and
            // "A". An item that does not give exactly two parts, such as "a=b=c", is skipped.
            foreach (string tempStr in StrToArrayEx(pcMapping, pcSeparator))
            {
                Array tempArray = tempStr.StrToArrayEx("=");
                if (tempArray.Length == 2)
                {
                    rArrayList.Add(new CalrivexIdName(tempArray.GetValue(0).ToString(), tempArray.GetValue(1).ToString()));
                }
            }

            return rArrayList;
        }

        public static IdCollection MappingToIdCollection(this string pcMapping)
        {
            return MappingToIdCollection(pcMapping, ",");
        }
        /// <summary>
        /// Uses the same parsing and skipping rules as MappingToArrayList, but collects the pairs
        /// into an IdCollection.
        /// </summary>
        public static IdCollection MappingToIdCollection(this string pcMapping, string pcSeparator)
        {
            IdCollection rIdCollection = new IdCollection();
            foreach (string tempStr in StrToArrayEx(pcMapping, pcSeparator))
            {
                Array tempArray = tempStr.StrToArrayEx("=");
                if (tempArray.Length == 2)
                {
                    rIdCollection.Add(new CalrivexIdName(tempArray.GetValue(0).ToString(), tempArray.GetValue(1).ToString()));
                }
            }
            return rIdCollection;
        }

        /// <summary>
        /// Splits both inputs on commas, respecting brackets and stripping them, then re-brackets
        /// every item. Example: "a,[b,c]" and "d" give "[a],[b,c],[d]". Duplicates are kept, and a
        /// null input adds nothing.
        /// </summary>
        public static string MergeCriteriaMapping(this string pcCriteria1, string pcCriteria2)
        {
            string MergedCriteria = "";
            string[] array1 = pcCriteria1.StrToArray(",");
            Array array2 = pcCriteria2.StrToArray(",");

            foreach (var item in array1)
            {
                MergedCriteria = MergedCriteria.AppendToStr(item);
            }
            foreach (var item in array2)
            {
                MergedCriteria = MergedCriteria.AppendToStr(item);
            }
            return MergedCriteria;
        }

        public static string DtToStr(this DateTime dateTime)
        {
            // Gives yyyy-MM-dd HH:mm:ss by replacing the T of the sortable "s" format with a
            // space.
            return dateTime.ToString("s").Replace("T", " ");
        }

        /// <summary>
        /// Parses with the current culture. Any failure, including a null string, returns the
        /// fallback value set on the next line instead of throwing.
        /// </summary>
        public static DateTime StrToDt(this string str)
        {
            DateTime dt = new DateTime(1900, 1, 1);
            try
            {
                dt = DateTime.Parse(str);
            }
            catch (Exception)
            {
            }

            return dt;
        }

        /// <summary>
        /// The default pattern gives 14 digits, from the four-digit year down to seconds.
        /// </summary>
        public static string DtToStrFormatter(this DateTime dateTime, string formatter = "yyyyMMddHHmmss")
        {
            return dateTime.ToString(formatter);
        }
        /// <summary>
        /// "T" and "d" are the current culture's long time and short date patterns.
        /// </summary>
        public static string DtToTimeStr(this DateTime dateTime)
        {
            return dateTime.ToString("T");
        }
        public static string DtToDateStr(this DateTime dateTime)
        {
            return dateTime.ToString("d");
        }

        public static int DtToSeconds(this DateTime dateTime)
        {
            // Seconds since that day's midnight, with the fraction dropped, so the range is 0 to
            // 86399.
            return (int)dateTime.TimeOfDay.TotalSeconds;
        }

        public static DateTime DtFromSeconds(int seconds)
        {
            // Counts from today's midnight: 3661 gives today at 01:01:01, values of 86400 or more
            // run into later days, and negative values go back into yesterday.
            return DateTime.Today + new TimeSpan(0, 0, seconds);
        }
        public static int GetTimeSpanMinute(this DateTime start, DateTime end)
        {
            // Convert.ToInt32 rounds to the nearest minute with ties to even: 90 seconds gives 2
            // and 150 seconds also gives 2. The result is negative when end is before start.
            return Convert.ToInt32(start.GetTimeSpan(end).TotalMinutes);
        }

        public static TimeSpan GetTimeSpan(this DateTime start, DateTime end)
        {
            return end - start;
        }
    }
}
