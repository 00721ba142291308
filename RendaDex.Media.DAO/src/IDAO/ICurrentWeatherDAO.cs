/*
 * Declares storage of current weather in the secondary database: add one or many, clear all,
 * delete by city id or ids, find one city's weather for a device, and load all.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.SecondaryDB;

namespace RendaDex.Media.IDAO
{
    public interface ICurrentWeatherDAO
    {
        void Add(CurrentWeatherModel model, DbConnection conn);
        void AddRange(List<CurrentWeatherModel> models, DbConnection conn);
        void Clear(DbConnection con);
        void DeleteByCityID(string cityId, DbConnection conn);
        void DeleteByCityID(List<string> cityIds, DbConnection con);
        CurrentWeatherModel FindByCityId(string id, DbConnection conn, string deviceId);
        List<CurrentWeatherModel> LoadAll(DbConnection conn);
    }
}
