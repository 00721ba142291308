/*
 * Records a client's player action. Process handles only the "save" action, after a
 * CommonPermission check; any other action falls through without a response. Save deserializes the
 * JSON "data" parameter into a PlayerActionModel and adds ResponderId "playeraction", the action,
 * the local time and the client IP. It then stores the record through PlayerActionService and
 * writes First true, or First false with the exception message.
 */
using System;
using System.Web;
using NLog;
using RendaDex.Media.Model;
using RendaDex.Media.Web.BehindCode.Utility;
using RendaDex.Media.Model.BLL;
using RendaDex.Media.Service;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Model.DB;
namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class PlayerActionResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get { return "playeraction"; }
        }

        public void Process()
        {
            var request = HttpContext.Current.Request;
            var response = HttpContext.Current.Response;
            var action = request.Params.Get("action").ToLower();
            switch (action)
            {           
                case "save":
                    if (CheckPermission(CommonPermission,false))
                        Save(request, response);
                    break;             
                default:
                    // Unlike DatabaseResponder, unknown actions are not passed to ActionNotFound;
                    // nothing is written.
                    break;
            }
        }

        private void Save(HttpRequest request, HttpResponse response)
        {
            var result = new ResponseModel();

            var data = request.Params.Get("data");

            try
            {          
                var service = new PlayerActionService();

                var playerAction = JsonHelper.DeserializeObject<PlayerActionModel>(data);

                playerAction.ResponderId = this.ID;
                // Save is reached only through the "save" case, so this is always "save".
                playerAction.Action = request.Params.Get("action").ToLower();
                playerAction.CreateTime = DateTime.Now;
                playerAction.Ip = ClientTool.GetIpAddress();

                service.Add(playerAction);

                result.First = true;
               
            }
            catch (Exception ex)
            {
                // The exception is not logged here; only its message is returned in Fourth.
                result.First = false;
                result.Fourth = ex.Message;


            }

            ResponseWrite(result);
        }
    }
}
