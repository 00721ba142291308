using System;
using System.Text.RegularExpressions;

namespace RendaDex.Media.CommonLibrary.Page
{
    /// <summary>
    /// Clauses of a page query: the sort order of a grid.
    /// </summary>
    public static class PageHelper
    {
        /// <summary>
        /// " order by `sort` direction"; a sort that is no plain column name gives defaultSort.
        /// </summary>
        public static string OrderBy(string sort, string direction, string defaultSort)
        {
            if (string.IsNullOrEmpty(sort) || !Regex.IsMatch(sort, "^[A-Za-z_][A-Za-z0-9_]*$"))
            {
                sort = defaultSort;
            }
            return string.Format(" order by `{0}` {1}", sort, "desc".Equals(direction, StringComparison.OrdinalIgnoreCase) ? "desc" : "asc");
        }
    }
}
