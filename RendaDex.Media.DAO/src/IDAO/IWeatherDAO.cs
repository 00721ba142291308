/*
 * Declares the data access for weather rows by city. AddRange takes a list of lists, Clear takes
 * only the connection, and the delete and find methods take city ids, with find also taking a
 * device id.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.SecondaryDB;

namespace RendaDex.Media.IDAO
{
    public interface IWeatherDAO
    {
        void AddRange(List<List<WeatherModel>> models, DbConnection conn);
        void Clear(DbConnection con);
        void DeleteByCityId(string id, DbConnection conn);
        void DeleteByCityId(List<string> cityIds, DbConnection con);
        List<WeatherModel> FindByCityId(string id, DbConnection conn, string deviceId);
        List<WeatherModel> LoadAll(DbConnection conn);
    }
}
