/*
 * Runs one warning query: it opens a connection, creates a new PlayerVariationDAO, passes minutes,
 * count, date and the open connection to FindWarn, and returns the tuples after disposing the
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RendaDex.Media.DBDAO;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.SecondaryDB;

namespace RendaDex.Media.Service
{
    public class PlayerVariationService : BaseService
    {
        public List<Tuple<string, string, int>> FindWarn(int minutes, int count, DateTime date)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();

                return new PlayerVariationDAO().FindWarn(minutes, count, date, conn);
            }
        }
    }
}
