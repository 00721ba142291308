using System;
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
                int eq = part.IndexOf('=');
                if (eq < 0) continue;
                string value = part.Substring(eq + 1).Trim();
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
    }
}
