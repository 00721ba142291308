/*
 * Declares storage for debug records. Rows are staged in a DataTable from NewMemoryTable, passed
 * to Insert, then queried or cleared per device.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace RendaDex.Media.IDAO
{
    public interface IDebugsDAO
    {
        DataTable NewMemoryTable();
        void Insert(DataTable table, DbConnection cn);
        /// <summary>
        /// Returns strings for one device from start onward, narrowed to the given file names.
        /// </summary>
        List<string> FindRecent(string deviceId, DateTime start, string[] filenames, DbConnection cn);
        void Clear(string deviceId, DbConnection cn);
    }
}
