/*
 * Handles weather requests chosen by the "action" parameter. Each action checks a permission,
 * fetches the shared WeatherService from ServiceManager, calls one service method and writes the
 * result to the current HTTP response. Add and LoadAll wrap their outcome in a ResponseModel sent
 * through ResponseWrite, with First as the success flag and Fourth as the error message. The
 * issue-time lookup writes raw text instead.
 */
using System;
using System.Collections.Generic;
using System.Web;
using RendaDex.Media.Constant;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.SecondaryDB;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class WeatherResponder : BaseResponder, IResponder
    {
        #region Properties

        public string ID
        {
            get { return "weather"; }
        }

        #endregion

        public void Process()
        {
            var request = HttpContext.Current.Request;
            var response = HttpContext.Current.Response;
            // A missing parameter yields null, which matches no case, so the response is left
            // empty.
            var action = request.Params.Get("action");
            switch (action)
            {
                case "add":
                    if (CheckPermission(CommonPermission, false))
                        Add(request, response);
                    break;
                case "findissuetime":
                    if (CheckPermission(CommonPermission, false))
                        FindIssueTimeByCityId(request, response);
                    break;
                case "loadall":
                    // Unlike the other actions, loading everything checks the weather_Save
                    // permission rather than CommonPermission.
                    if(CheckPermission("weather_Save", true))
                    LoadAll(request, response);
                    break;
            }
        }

        private void LoadAll(HttpRequest request, HttpResponse response)
        {
            var responseModel = new ResponseModel();
            try
            {
                WeatherService service =
                    ServiceManager.GetByType(typeof(WeatherService)) as WeatherService;
                var list = service.LoadAll();
                responseModel.First = true;
                // Second carries the loaded list back to the caller alongside the success flag.
                responseModel.Second = list;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                responseModel.Fourth = ex.Message;
                responseModel.First = false;
            }
            ResponseWrite(responseModel);
        }

        private void Add(HttpRequest request, HttpResponse response)
        {
            var responseModel = new ResponseModel();
            var data = request.Params.Get("data");
            try
            {
                // The payload is a JSON array of arrays of WeatherModel; a malformed payload
                // throws here and comes back as First = false with the exception message.
                var list = JsonHelper.DeserializeObject<List<List<WeatherModel>>>(data);
                WeatherService service =
                    ServiceManager.GetByType(typeof (WeatherService)) as WeatherService;
                responseModel.First = service.Add(list);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                responseModel.First = false;
                responseModel.Fourth = ex.Message;
            }
            ResponseWrite(responseModel);
        }

        private void FindIssueTimeByCityId(HttpRequest request, HttpResponse response)
        {
            var cityId = request.Params.Get("cityId");
            try
            {
                var service = ServiceManager.GetByType(typeof(WeatherService)) as WeatherService;
                var issueTime = service.FindIssueTimeByCityId(cityId);
                // The value is written as plain text, so callers read the body directly rather
                // than a ResponseModel.
                response.Write(issueTime);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                // On failure, DateTime.MinValue is written in the server culture's format instead
                // of an error body.
                response.Write(DateTime.MinValue.ToString());
            }
        }
    }
}
