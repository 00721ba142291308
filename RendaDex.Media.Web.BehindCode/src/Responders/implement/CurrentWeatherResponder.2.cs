/*
 * Handles weather requests chosen by the "action" parameter: "add" stores a JSON list of
 * current-weather records, "loadall" returns every stored record, and "findissuetime" returns one
 * city's issue time as plain text. Each handler fetches CurrentWeatherService from ServiceManager
 * on every call. The first two reply through ResponseWrite with a ResponseModel whose First flag
 * reports success and whose Fourth field carries any error message. The third writes a bare date
 * string instead.
 */
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.SecondaryDB;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using System;
using System.Collections.Generic;
using System.Web;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class CurrentWeatherResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get { return "currentWeather"; }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            string action = request.Params.Get("action");

            // Matching is exact and case-sensitive, so a missing or unknown action falls through
            // every case and the response stays empty.
            switch (action)
            {
                case "add":
                    Add(request, response);
                    break;
                case "findissuetime":
                    FindIssueTimeByCityId(request, response);
                    break;
                case "loadall":
                    LoadAll(request, response);
                    break;
            }
        }
        /// <summary>
        /// 插入或修改天气信息
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void Add(HttpRequest request, HttpResponse response)
        {
            ResponseModel rm = new ResponseModel();

            string data = request.Params.Get("data");

            try
            {
                // The data parameter is read as a JSON array of CurrentWeatherModel objects; a
                // malformed value throws here and is reported through the catch.
                List<CurrentWeatherModel> model = JsonHelper.DeserializeObject<List<CurrentWeatherModel>>(data);

                CurrentWeatherService service = ServiceManager.GetByType(typeof(CurrentWeatherService)) as CurrentWeatherService;

                // First takes whatever AddRange reports, so a false here comes from the service
                // rather than from an exception.
                rm.First = service.AddRange(model);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rm.First = false;
                rm.Fourth = ex.Message;
            }

            ResponseWrite(rm, false);
        }

        /// <summary>
        /// 初始化天气列表数据
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void LoadAll(HttpRequest request, HttpResponse response)
        {
            ResponseModel rm = new ResponseModel();

            try
            {
                CurrentWeatherService service = ServiceManager.GetByType(typeof(CurrentWeatherService)) as CurrentWeatherService;

                List<CurrentWeatherModel> list = service.LoadAll();

                rm.First = true;
                rm.Second = list;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rm.Fourth = ex.Message;
                rm.First = false;
            }

            ResponseWrite(rm, false);
        }
        /// <summary>
        /// 获取对应城市城市的发布时间
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void FindIssueTimeByCityId(HttpRequest request, HttpResponse response)
        {
            string cityId = request.Params.Get("cityId");
            try
            {
                CurrentWeatherService service = ServiceManager.GetByType(typeof(CurrentWeatherService)) as CurrentWeatherService;

                DateTime issueTime = service.FindIssueTimeByCityId(cityId);

                // The date is written with DateTime.ToString(), so its format follows the server's
                // current culture.
                response.Write(issueTime.ToString());
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                // Any failure yields the DateTime.MinValue string instead of an error, so callers
                // must treat year 1 as "no issue time found".
                response.Write(DateTime.MinValue.ToString());
            }
        }
    }
}
