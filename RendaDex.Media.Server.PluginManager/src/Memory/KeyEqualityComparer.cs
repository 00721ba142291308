using System;
using System.Collections.Generic;

namespace RendaDex.Media.Server.PluginManager.Memory
{
    public class KeyEqualityComparer : IEqualityComparer<string>
    {
        /// <summary>
        /// Equality and hashing must use the same culture-sensitive, case-insensitive rule, so keys
        /// that compare equal always land on the same hash.
        /// </summary>
        public bool Equals(string x, string y)
        {
            return string.Compare(x, y, true) == 0;
        }

        public int GetHashCode(string obj)
        {
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj);
        }
    }
}
