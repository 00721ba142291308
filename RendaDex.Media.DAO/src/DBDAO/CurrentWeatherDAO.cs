/*
 * Keeps the current weather rows of table currentweather. Rows are added with one insert each, and
 * an id is made when the model has none. Rows are removed all at once or by city, and read either
 * as the newest row of one city or as every row ordered by city.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.SecondaryDB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Current weather (table currentweather), one record per city id (the area's Url). A record
    /// without id gets a new one.
    /// </summary>
    public class CurrentWeatherDAO : BaseDAO, ICurrentWeatherDAO
    {
        private static readonly string[] Columns = { "Id", "CityId", "CollectTime", "WindDirection", "WindLevel", "Humidity", "Temperature", "IssueTime", "DisplayName" };

        public void Add(CurrentWeatherModel model, DbConnection conn)
        {
            // The id is written back into the model before the insert, so the caller's object
            // carries the key stored in the row.
            if (string.IsNullOrEmpty(model.Id)) model.Id = NewID();
            Insert(conn, "currentweather", model, Columns);
        }

        public void AddRange(List<CurrentWeatherModel> models, DbConnection conn)
        {
            // Each model goes through Add, so every one gets its own id check and its own insert
            // statement.
            foreach (CurrentWeatherModel model in models) Add(model, conn);
        }

        public void Clear(DbConnection con)
        {
            Execute(con, "delete from `currentweather`");
        }

        public void DeleteByCityID(string cityId, DbConnection conn)
        {
            DeleteByCityID(new List<string> { cityId }, conn);
        }

        public void DeleteByCityID(List<string> cityIds, DbConnection con)
        {
            var parms = new List<DbParameter>();
            // The SQL argument is built first, where InList is handed parms, so parms.ToArray,
            // evaluated after it, sees what InList added.
            Execute(con, "delete from `currentweather` where `CityId` in (" + InList(cityIds, parms) + ")", parms.ToArray());
        }

        /// <summary>
        /// The latest record of the city (deviceId, the asking player's, does not narrow it).
        /// </summary>
        public CurrentWeatherModel FindByCityId(string id, DbConnection conn, string deviceId)
        {
            return QueryOne<CurrentWeatherModel>(conn, "select * from `currentweather` where `CityId` = @id order by `CollectTime` desc limit 1", P("@id", id));
        }

        public List<CurrentWeatherModel> LoadAll(DbConnection conn)
        {
            return Query<CurrentWeatherModel>(conn, "select * from `currentweather` order by `CityId`");
        }
    }
}
