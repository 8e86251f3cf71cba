/*
 * Extension methods for distinct-by-key filtering and for merging one dictionary or Hashtable into
 * another. A flag decides whether the second's values overwrite keys that are already present.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace EldaRo.ToolCommon.StringModel
{
    public static class ListHelper
    {
        /// <summary>
        /// Distinct keeps the first item seen for each key and runs lazily, so getField is called
        /// only when the result is enumerated.
        /// </summary>
        public static IEnumerable<T> CalrivexDistinct<T, TC>(this IEnumerable<T> source, Func<T, TC> getField)
        {
            return source.Distinct(new EldaRo.ToolCommon.StringModel.Compare<T, TC>(getField));
        }
        /// <summary>
        /// Mutates and returns first, or a new dictionary when first is null; keys are matched with
        /// first's comparer. Example: first {a:1}, second {a:2, b:3}: with isCover true the result
        /// is {a:2, b:3}, with false it is {a:1, b:3}.
        /// </summary>
        public static Dictionary<string, T> MergeDictionary<T>(this Dictionary<string, T> first, Dictionary<string, T> second, bool isCover = true)
        {
            if (first == null) { first = new Dictionary<string, T>(); }
            if (second == null) { return first; }
            foreach (var item in second.Keys)
            {
                if (first.ContainsKey(item))
                {
                    if (isCover)
                    {
                        first[item] = second[item];
                    }
                }
                else
                {
                    first.Add(item, second[item]);
                }
            }
            return first;
        }

        /// <summary>
        /// Follows the same null and overwrite rules as MergeDictionary, for untyped keys and
        /// values.
        /// </summary>
        public static Hashtable MergeHashtable(this Hashtable first, Hashtable second, bool isCover = true)
        {
            if (first == null) { first = new Hashtable(); }
            if (second == null) { return first; }
            foreach (object item in second.Keys)
            {
                if (first.ContainsKey(item))
                {
                    if (isCover)
                    {
                        first[item] = second[item];
                    }
                }
                else
                {
                    first.Add(item, second[item]);
                }
            }
            return first;
        }
    }
}
