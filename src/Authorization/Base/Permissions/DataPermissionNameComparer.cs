/*
 * Equality comparer for permission name strings that treats null and empty as equal, compares
 * other names exactly, and applies one suffix rule.
 */
using System;
using System.Collections.Generic;

namespace EldaRo.Authorization.Base.Permissions
{
    internal class DataPermissionNameComparer : IEqualityComparer<string>
    {
        /// <summary>
        /// Each read builds a new comparer; it holds no state.
        /// </summary>
        public static DataPermissionNameComparer Instance { get { return new DataPermissionNameComparer(); } }

        public bool Equals(string x, string y)
        {
            if (string.IsNullOrEmpty(x) && string.IsNullOrEmpty(y))
            {
                return true;
            }

            if (string.IsNullOrEmpty(x) || string.IsNullOrEmpty(y))
            {
                return false;
            }

            // string.Format yields "@1", so a non-empty x with that suffix matches any non-empty
            // y.
            if (x.EndsWith(string.Format("@{0}", 1)))
            {
                return true;
            }

            return x == y;
        }

        public int GetHashCode(string obj)
        {
            return obj.GetHashCode();
        }
    }
}
