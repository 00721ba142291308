/*
 * Handles the "currentWeather" requests. Process reads the action parameter and, once
 * CheckPermission passes, hands add, findissuetime or loadall to a private handler. Each handler
 * fetches CurrentWeatherService from ServiceManager on every call and shares no state with the
 * others. Add and LoadAll reply through ResponseWrite with a ResponseModel, where First is the
 * success flag and Fourth the error message. FindIssueTimeByCityId instead writes a bare date
 * string to the response.
 */
using System;
using System.Collections.Generic;
using System.Web;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Service;
using RendaDex.Media.Model.SecondaryDB;
using RendaDex.Media.Serialization;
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
            var request = HttpContext.Current.Request;
            var response = HttpContext.Current.Response;
            var action = request.Params.Get("action");
            // The match is exact and case-sensitive, so "Add" does not match "add"; a missing or
            // unknown action falls through and nothing is written.
            switch (action)
            {
                case "add":
                    if (CheckPermission(this.CommonPermission, false))
                        Add(request, response);
                    break;
                case "findissuetime":
                    if (CheckPermission(this.CommonPermission, false))
                        FindIssueTimeByCityId(request, response);
                    break;
                case "loadall":
                    if (CheckPermission(this.CommonPermission, false))
                        LoadAll(request, response);
                    break;
            }
        }
        private void Add(HttpRequest request, HttpResponse response)
        {
            ResponseModel _result = new ResponseModel();
            string data = request.Params.Get("data");
            try
            {
                // data must be a JSON array of weather records; a null or malformed value throws
                // into the catch below, which replies First = false with the exception message in
                // Fourth.
                List<CurrentWeatherModel> models = JsonHelper.DeserializeObject<List<CurrentWeatherModel>>(data);
                CurrentWeatherService _weatherService = ServiceManager.GetByType(typeof(CurrentWeatherService)) as CurrentWeatherService;
                // First carries the single result AddRange returns for the whole batch.
                _result.First = _weatherService.AddRange(models);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                _result.First = false;
                _result.Fourth = ex.Message;
            }
            this.ResponseWrite(_result);
        }

        private void LoadAll(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            try
            {
                CurrentWeatherService weatherService = ServiceManager.GetByType(typeof(CurrentWeatherService)) as CurrentWeatherService;
                List<CurrentWeatherModel> models = weatherService.LoadAll();
                result.First = true;
                result.Second = models;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                result.Fourth = ex.Message;
                result.First = false;
            }
            ResponseWrite(result);
        }
        /// <summary>
        /// A missing cityId is passed to the service as null. Any failure writes DateTime.MinValue
        /// formatted with the server's current culture, so callers must read that value as the
        /// failure marker.
        /// </summary>
        private void FindIssueTimeByCityId(HttpRequest request, HttpResponse response)
        {
            string cityId = request.Params.Get("cityId");
            try
            {
                CurrentWeatherService weatherService = ServiceManager.GetByType(typeof(CurrentWeatherService)) as CurrentWeatherService;
                DateTime issueTime = weatherService.FindIssueTimeByCityId(cityId);
                response.Write(issueTime.ToString());
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                response.Write(DateTime.MinValue.ToString());
            }

        }

    }
}
