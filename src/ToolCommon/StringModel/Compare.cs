/*
 * Equality comparer that calls two items equal when a key selector returns equal keys under the
 * key type's default comparer. Hashing uses the same key, so Equals and GetHashCode always agree.
 */
using System;
using System.Collections.Generic;

namespace EldaRo.ToolCommon.StringModel
{
    public class Compare<T, TC> : IEqualityComparer<T>
    {
        private Func<T, TC> GetField { get; }
        public Compare(Func<T, TC> getField)
        {
            GetField = getField;
        }
        public bool Equals(T x, T y)
        {
            return EqualityComparer<TC>.Default.Equals(GetField(x), GetField(y));
        }

        public int GetHashCode(T obj)
        {
            return EqualityComparer<TC>.Default.GetHashCode(GetField(obj));
        }
    }
}
