/*
 * Holds utility methods for the data layer. One splits a connection string into a
 * ConnectionStringModel. One runs a shell command and judges it by its error output. One parses
 * '$'-separated player state strings into tuples. The methods share no state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using RendaDex.Media.Model.BLL;

namespace RendaDex.Media.CommonLibrary
{
    public static class CommonMethod
    {
        /// <summary>
        /// The parts of a "server=..;port=..;database=..;user id=..;password=.." connection string
        /// (keys compared without case); a part it lacks stays null.
        /// </summary>
        public static ConnectionStringModel ParseConnectionString(string connectionString)
        {
            ConnectionStringModel model = new ConnectionStringModel();
            foreach (string part in connectionString.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Parts without '=' are skipped; the value is everything after the first '=', so
                // "password=a=b" gives "a=b".
                int eq = part.IndexOf('=');
                if (eq < 0) continue;
                string value = part.Substring(eq + 1).Trim();
                // Keys not listed are ignored, and a repeated key overwrites the earlier value;
                // e.g. "Server=db1; PORT=3306" gives Ip "db1" and Port "3306".
                switch (part.Substring(0, eq).Trim().ToLowerInvariant())
                {
                    case "server": model.Ip = value; break;
                    case "port": model.Port = value; break;
                    case "database": model.Database = value; break;
                    case "user id": model.User = value; break;
                    case "password": model.Password = value; break;
                }
            }
            return model;
        }
        /// <summary>
        /// Runs a command in the shell; a failure is what it writes to stderr (warnings aside).
        /// </summary>
        public static BusinessResultModel ExecuteCommand(string command)
        {
            var result = new BusinessResultModel();
            try
            {
                // Double quotes in the command are backslash-escaped so the whole command stays
                // one argument to sh -c.
                var psi = new ProcessStartInfo("/bin/sh", "-c \"" + command.Replace("\"", "\\\"") + "\"");
                psi.UseShellExecute = false;
                psi.RedirectStandardError = true;
                using (var p = Process.Start(psi))
                {
                    // Stderr is read to its end before WaitForExit, so a process that fills the
                    // pipe is not left waiting for a reader.
                    string error = p.StandardError.ReadToEnd();
                    p.WaitForExit();
                    // The exit code is not consulted: empty stderr, or stderr containing
                    // "Warning", counts as success.
                    result.Result = string.IsNullOrWhiteSpace(error) || error.Contains("Warning");
                    result.Message = result.Result ? null : error;
                }
            }
            catch (Exception ex)
            {
                result.Result = false;
                result.Message = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Player states "deviceId$state$variation$yyyy-MM-dd HH:mm:ss" as tuples.
        /// </summary>
        public static List<Tuple<string, uint, sbyte, DateTime>> ToTupleList(this List<string> keyvalues)
        {
            var list = new List<Tuple<string, uint, sbyte, DateTime>>();
            foreach (string item in keyvalues)
            {
                string[] v = item.Split('$');
                // An item with fewer than four fields, an out-of-range number or another time
                // format throws and fails the whole list; e.g. "dev1$2$-1$<time>" gives ("dev1",
                // 2, -1, time).
                list.Add(Tuple.Create(v[0], uint.Parse(v[1]), sbyte.Parse(v[2]),
                    DateTime.ParseExact(v[3], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)));
            }
            return list;
        }
    }
}
