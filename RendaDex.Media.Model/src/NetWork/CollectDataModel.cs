/*
 * Pairs a list of ids with a list of collector strings, both starting empty and replaceable
 * through their setters. The three string constants sit alongside, and nothing here checks list
 * entries against them.
 */
using System.Collections.Generic;

namespace RendaDex.Media.Model.NetWork
{
    public class CollectDataModel
    {
        // FIELD: AREA_COLLECTOR
        public const string AREA_COLLECTOR = "AreaCollector";
        // FIELD: WEATHER_COLLECTOR
        public const string WEATHER_COLLECTOR = "WeatherCollector";
        public const string CURRENTWEATHERCOLLECTOR = "CurrentWeatherCollector";
        // FIELD: ids
        private List<string> ids = new List<string>();
        // PROPERTY: ids
        public List<string> Ids { get { return ids; } set { ids = value; } }

        // FIELD: collectors
        private List<string> collectors = new List<string>();
        // PROPERTY: collectors
        public List<string> Collectors { get { return collectors; } set { collectors = value; } }

    }
}
