/*
 * Serves video-on-demand data to the player: categories, film lists and film details, plus
 * play-count and access-time reports. Process lowercases the action and dispatches it, and every
 * handler gets WmPlayerVodService from ServiceManager. The three read handlers write a
 * ResponseModel with the result in Second and Success set. The two report handlers instead write a
 * ResultModel, whose Flag says whether the call completed and whose Text carries any error
 * message. Every handler catches, logs and reports its own exceptions.
 */
using System;
using System.Web;
using RendaDex.Media.Model.DB.WM.Player;
using RendaDex.Media.Service;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Web.BehindCode.Utility;
namespace RendaDex.Media.Web.BehindCode.Responders.WardMedia
{
    /// <summary>
    /// 病房点播响应
    /// 播放器专用
    /// </summary>
    public class WmPlayerVodResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get { return "WardMediaVod"; }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // The action must be present, because ToLower is called on it directly. Labels match
            // the lowercased action names, and an unknown action runs no handler.
            string action = request.Params.Get("action").ToLower();
            switch (action)
            {
                case "getfilminfo":
                    GetFilmInfo(request, response);
                    break;
                case "getfilmlist":
                    GetFilmList(request, response);
                    break;
                case "getvodcatelist":
                    GetVodCateList(request, response);
                    break;
                case "submitplaycount":
                    SubmitPlayCount(request, response);
                    break;
                case "submitaccesstime":
                    SubmitAccessTime(request, response);
                    break;
                default:
                    break;
            }
        }

        private void SubmitAccessTime(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseModel = new ResponseModel();
            ResultModel resultModel = new ResultModel();
            try
            {
                string FilmId = request.Params["FilmId"];
                string VideoId = request.Params["VideoId"];
                string DeviceId = request.Params["DeviceId"];

                WmPlayerVodService service = ServiceManager.GetByType(typeof(WmPlayerVodService)) as WmPlayerVodService;
                // Flag becomes true once the service call returns without an exception.
                bool result = service.SubmitAccessTime(FilmId, VideoId, DeviceId);

                resultModel.Flag = true;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseModel.First = false;
                responseModel.Fourth = e.Message;
                // Only resultModel is written below, so the client receives the error through Text
                // with Flag false.
                resultModel.Text = e.Message;
                resultModel.Flag = false;
            }
            ResponseWrite(resultModel);
        }

        private void SubmitPlayCount(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseModel = new ResponseModel();
            ResultModel resultModel = new ResultModel();
            try
            {
                string FilmId = request.Params["FilmId"];
                string VideoId = request.Params["VideoId"];
                string DeviceId = request.Params["DeviceId"];

                WmPlayerVodService service = ServiceManager.GetByType(typeof(WmPlayerVodService)) as WmPlayerVodService;
                // Takes the same three ids as SubmitAccessTime and reports through Flag and Text
                // in the same way.
                bool result = service.SubmitPlayCount(FilmId, VideoId, DeviceId);

                resultModel.Flag = true;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseModel.First = false;
                responseModel.Fourth = e.Message;
                resultModel.Text = e.Message;
                resultModel.Flag = false;
            }
            ResponseWrite(resultModel);
        }

        /// <summary>
        /// 获取影片信息
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetFilmInfo(HttpRequest request, HttpResponse response)
        {
            InterfaceFilm film = new InterfaceFilm();
            ResponseModel responseModel = new ResponseModel();
            try
            {
                string FilmId = request.Params["FilmId"];
                string DeviceId = request.Params["DeviceId"];
                WmPlayerVodService service = ServiceManager.GetByType(typeof(WmPlayerVodService)) as WmPlayerVodService;
                // The film returned for FilmId and DeviceId is wrapped in InterfaceFilm and sent
                // as Second.
                Film filmModel = service.GetFilmInfo(FilmId, DeviceId);

                film.Film = filmModel;
                responseModel.First = true;
                responseModel.Second = film;
                responseModel.Success = true;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseModel.First = false;
                responseModel.Fourth = e.Message;
            }
            ResponseWrite(responseModel, false);
        }

        /// <summary>
        /// 获取影片列表
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetFilmList(HttpRequest request, HttpResponse response)
        {
            InterfaceFilms films = new InterfaceFilms();
            ResponseModel responseModel = new ResponseModel();
            try
            {
                string VodCateId = request.Params["VodCateId"];
                string DeviceId = request.Params["DeviceId"];
                string curPage = request.Params["curPage"];
                string pageSize = request.Params["pageSize"];
                WmPlayerVodService service = ServiceManager.GetByType(typeof(WmPlayerVodService)) as WmPlayerVodService;

                // curPage and pageSize are passed as raw strings, together with the address and
                // port from WebConfiguration. The service builds the whole InterfaceFilms, which
                // replaces the instance created above.
                films = service.GetFilmList(VodCateId, DeviceId, curPage, pageSize, WebConfiguration.Adress, WebConfiguration.WebPort);
                responseModel.First = true;
                responseModel.Second = films;
                responseModel.Success = true;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseModel.First = false;
                responseModel.Fourth = e.Message;
            }
            ResponseWrite(responseModel, false);
        }

        /// <summary>
        /// 获取点播分类列表
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetVodCateList(HttpRequest request, HttpResponse response)
        {
            InterfaceVodCates vodCates = new InterfaceVodCates();
            ResponseModel responseModel = new ResponseModel();
            try
            {
                string DeviceId = request.Params["DeviceId"];
                WmPlayerVodService service = ServiceManager.GetByType(typeof(WmPlayerVodService)) as WmPlayerVodService;

                // The service returns the device's categories already as InterfaceVodCates, so the
                // instance created above is replaced.
                vodCates = service.GetVodCateList(DeviceId);

                responseModel.First = true;
                responseModel.Second = vodCates;
                responseModel.Success = true;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseModel.First = false;
                responseModel.Fourth = e.Message;
            }
            ResponseWrite(responseModel, false);
        }
    }
}
