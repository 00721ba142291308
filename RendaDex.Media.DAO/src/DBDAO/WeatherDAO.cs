using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.SecondaryDB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Weather forecasts (table weather): rows per city id (the area's Url) and date. A row without
    /// id gets a new one.
    /// </summary>
    public class WeatherDAO : BaseDAO, IWeatherDAO
    {
        private static readonly string[] Columns = { "Id", "CityId", "Date", "CollectTime", "DayWeather", "NightWeather", "MaxTemperature", "MinTemperature",
            "Wind", "WindDescription", "IssueTime", "DisplayName" };

        public void AddRange(List<List<WeatherModel>> models, DbConnection conn)
        {
            foreach (List<WeatherModel> city in models)
            {
                foreach (WeatherModel model in city)
                {
                    if (string.IsNullOrEmpty(model.Id)) model.Id = NewID();
                    Insert(conn, "weather", model, Columns);
                }
            }
        }

        public void Clear(DbConnection con)
        {
            Execute(con, "delete from `weather`");
        }

        public void DeleteByCityId(string id, DbConnection conn)
        {
            DeleteByCityId(new List<string> { id }, conn);
        }

        public void DeleteByCityId(List<string> cityIds, DbConnection con)
        {
            var parms = new List<DbParameter>();
            Execute(con, "delete from `weather` where `CityId` in (" + InList(cityIds, parms) + ")", parms.ToArray());
        }

        /// <summary>
        /// The city's rows by date (deviceId, the asking player's, does not narrow them).
        /// </summary>
        public List<WeatherModel> FindByCityId(string id, DbConnection conn, string deviceId)
        {
            return Query<WeatherModel>(conn, "select * from `weather` where `CityId` = @id order by `Date`", P("@id", id));
        }

        public List<WeatherModel> LoadAll(DbConnection conn)
        {
            return Query<WeatherModel>(conn, "select * from `weather` order by `CityId`, `Date`");
        }
    }
}
