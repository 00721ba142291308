using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using RendaDex.Media.Localization;
using RendaDex.Media.Model.NetWork;
using RendaDex.Media.Model.SecondaryDB;
using RendaDex.Media.Serialization;
using RendaDex.Media.Server.TCPPlugin.Base;
using RendaDex.Media.NetWork;

namespace RendaDex.Media.Server.TCPPlugin.Collect
{
    /// <summary>
    /// 数据采集：1201 without a body starts the area collector; with a CollectDataModel, the named
    /// collectors for its ids. 1202 says the collection has started; a body that is not a
    /// CollectDataModel, or names no known collector, is refused with 3. The collection then reads
    /// the collected areas (those of the ids, if any) through DBService, asks the weather source
    /// (ServerConfiguration.WeatherSourceURL and the area's Url, its city code) for each, and saves
    /// the current weather (CurrentWeatherCollector) and forecasts (WeatherCollector; both for the
    /// AreaCollector) of an issue newer than the city's kept one through DBService.
    /// </summary>
    public class CollectPlugin : TCPPluginBase
    {
        private static readonly string[] Collectors = { CollectDataModel.AREA_COLLECTOR, CollectDataModel.WEATHER_COLLECTOR, CollectDataModel.CURRENTWEATHERCOLLECTOR };

        public override string Caption
        {
            get { return LocalizationManager.Get("PluginCollectCaption"); }
        }

        public override string Name
        {
            get { return "Collect"; }
        }

        public override int Type
        {
            get { return 1201; }
        }

        public override string MessageName
        {
            get { return "Collect"; }
        }

        public override void Do(Socket accept, byte[] data)
        {
            try
            {
                CollectDataModel collect = new CollectDataModel();
                if (data == null || data.Length == 0)
                {
                    collect.Collectors.Add(CollectDataModel.AREA_COLLECTOR);
                }
                else
                {
                    collect = MessageHelper.Unpack<CollectDataModel>(data);
                }
                if (collect == null || collect.Collectors.Count == 0 || collect.Collectors.Any(c => !Collectors.Contains(c)))
                {
                    TCPSafeOperator.Send(accept, MessageHelper.Pack(3));
                    Output(accept.RemoteEndPoint + " " + LocalizationManager.Get("ParseFialure"));
                    return;
                }
                Output(String.Format("{0} {1}: {2}", accept.RemoteEndPoint, String.Join(",", collect.Collectors), String.Join(",", collect.Ids)));
                TCPSafeOperator.Send(accept, MessageHelper.Pack(1202));
                ThreadPool.QueueUserWorkItem(_ => Collect(collect));
            }
            catch (Exception ex)
            {
                TCPSafeOperator.Send(accept, MessageHelper.Pack(3));
                Output(ex.Message);
            }
        }

        /// <summary>
        /// What the weather source answers for a city: its current weather and its forecasts.
        /// </summary>
        public class SourceWeather
        {
            public CurrentWeatherModel Current { get; set; }
            public List<WeatherModel> Forecast { get; set; }
        }

        private void Collect(CollectDataModel collect)
        {
            bool all = collect.Collectors.Contains(CollectDataModel.AREA_COLLECTOR);
            foreach (AreaModel area in PluginCore.DB.FindAreaList().Where(a => collect.Ids.Count == 0 || collect.Ids.Contains(a.Id)))
            {
                try
                {
                    SourceWeather weather;
                    using (var web = new WebClient { Encoding = Encoding.UTF8 })
                        weather = JsonHelper.DeserializeObject<SourceWeather>(web.DownloadString(PluginCore.Server.WeatherSourceURL + Uri.EscapeDataString(area.Url)));
                    CurrentWeatherModel kept = PluginCore.DB.FindCurrentWeatherByCityId(area.Url);
                    if (kept != null && kept.IssueTime >= weather.Current.IssueTime) continue;
                    weather.Forecast.ForEach(w => { w.CityId = area.Url; w.DisplayName = area.DisplayName; w.CollectTime = DateTime.Now; });
                    weather.Current.CityId = area.Url;
                    weather.Current.DisplayName = area.DisplayName;
                    weather.Current.CollectTime = DateTime.Now;
                    bool saved = (!all && !collect.Collectors.Contains(CollectDataModel.CURRENTWEATHERCOLLECTOR)) || PluginCore.DB.SaveWeather(new[] { weather.Current });
                    saved &= (!all && !collect.Collectors.Contains(CollectDataModel.WEATHER_COLLECTOR)) || PluginCore.DB.SaveWeatherList(weather.Forecast.ToArray());
                    Output(String.Format("{0} ({1}): {2}", area.Name, area.Url, saved));
                }
                catch (Exception ex)
                {
                    Output(area.Name + ": " + ex.Message);
                }
            }
        }
    }
}
