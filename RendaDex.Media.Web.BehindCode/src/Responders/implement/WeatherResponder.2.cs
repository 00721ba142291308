/*
 * Handles web requests for weather data by dispatching on the "action" request parameter to store
 * forecasts, load every stored weather record, or look up a city's issue time. Each handler
 * fetches the WeatherService from ServiceManager on every call. The add and loadall handlers wrap
 * their outcome in a ResponseModel written through ResponseWrite, while the issue-time lookup
 * writes plain text. Exceptions are logged and reported to the client rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Web;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Service;
using RendaDex.Media.Serialization;
using RendaDex.Media.Model.SecondaryDB;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class WeatherResponder : BaseResponder, IResponder
    {
        /// <summary>
        /// Fixed identifier exposed through IResponder.
        /// </summary>
        public string ID
        {
            get { return "weather"; }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            string action = request.Params.Get("action");
            // A missing or unrecognised action matches no case, so nothing is written to the
            // response.
            switch (action)
            {
                case "add":
                    {
                        Add(request, response);
                        break;
                    }
                case "findissuetime":
                    {
                        FindIssueTimeByCityId(request, response);
                        break;
                    }
                case "loadall":
                    {
                        LoadAll(request, response);
                        break;
                    }
            }
        }

        private void LoadAll(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseModel = new ResponseModel();
            try
            {
                WeatherService service = ServiceManager.GetByType(typeof(WeatherService)) as WeatherService;
                List<WeatherModel> list = service.LoadAll();

                // First flags success and Second carries the list; on failure Fourth carries the
                // exception message instead.
                responseModel.First = true;
                responseModel.Second = list;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseModel.Fourth = e.Message;
                responseModel.First = false;
            }
            ResponseWrite(responseModel, false);
        }

        private void Add(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseModel = new ResponseModel();
            string context = request.Params.Get("data");
            try
            {
                // The data parameter is read as JSON for a list of lists of WeatherModel; if
                // deserialization throws, the catch block reports the failure.
                List<List<WeatherModel>> weatherList = JsonHelper.DeserializeObject<List<List<WeatherModel>>>(context);
                WeatherService service = ServiceManager.GetByType(typeof(WeatherService)) as WeatherService;
                // First takes the boolean returned by the service directly.
                responseModel.First = service.Add(weatherList);
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseModel.First = false;
                responseModel.Fourth = e.Message;
            }
            ResponseWrite(responseModel, false);
        }

        private void FindIssueTimeByCityId(HttpRequest request, HttpResponse response)
        {
            string CityId = request.Params.Get("cityId");
            try
            {
                WeatherService service = ServiceManager.GetByType(typeof(WeatherService)) as WeatherService;
                
                DateTime time = service.FindIssueTimeByCityId(CityId);
                // The DateTime is written through its default string conversion, not as JSON.
                response.Write(time);
            }
            catch (Exception e)
            {
                nlog.Error(e);
                // On any error the client receives DateTime.MinValue as text, so callers must
                // treat that value as failure.
                response.Write(DateTime.MinValue.ToString());
            }
        }
    }
}
