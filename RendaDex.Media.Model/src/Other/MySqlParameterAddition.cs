/*
 * Appends a DbParameter by returning a new array one slot longer; the input array is left
 * unchanged.
 */
using System;

using System.Data.Common;

namespace RendaDex.Media.Model.Other
{
    public static class MySqlParameterAddition
    {
        public static DbParameter[] AppendParameter(DbParameter[] parameters,DbParameter newParam)
        {
            // An empty input yields a one-element array; a null input throws.
            DbParameter[] p = new DbParameter[parameters.Length + 1];
            Array.Copy(parameters, p, parameters.Length);
            p[p.Length-1] = newParam;

            return p;
        }
    }
}
