/*
 * Handles an external control request. It reads group, player, controlType and programName from
 * the request parameters, resolves them to a list of player device ids, and dispatches to reboot,
 * shutdown or emergency-program sending. Each action fetches the current online player list once
 * and acts only on resolved ids found in it. The response body is the count of calls that returned
 * true. The id list is built before the permission check, so the lookups run even when the action
 * is then skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RendaDex.Media.Service;
using RendaDex.Media.Model.DB;
using System.Xml.Serialization;
using RendaDex.Media.Web.BehindCode.Utility;
using RendaDex.Media.Constant;
using RendaDex.Media.Serialization;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class ExternControlResponder : BaseResponder, IResponder
    {
        #region IResponder 成员

        public string ID
        {
            get { return "externControl"; }
        }

        /// <summary>
        /// Any controlType other than the three handled values falls to the default branch, so no
        /// action runs and this method writes nothing to the response.
        /// </summary>
        public void Process()
        {
            var request = System.Web.HttpContext.Current.Request;
            var response = System.Web.HttpContext.Current.Response;

            var group = request.Params.Get("group");
            var player = request.Params.Get("player");
            var type = request.Params.Get("controlType");
            var programName= request.Params.Get("programName");

            var macs=GetPlayers(group ,player);

            switch (type)
            {
                case "reboot":
                    if (CheckPermission(CommonPermission, true))
                        Reboot(macs);
                    break;
                case "shutdown":
                    if (CheckPermission(CommonPermission, true))
                        Shutdown(macs);
                    break;
                case "send":
                    if (CheckPermission(CommonPermission, true))
                        SendProgram(programName,macs);
                    break;
                default:
                    break;
            }
        }

       

     

        /// <summary>
        /// A group of "0" means a single player looked up by its code; any other value is treated
        /// as a group code and resolved to group ids first. Any exception during lookup yields an
        /// empty list, so a permitted action then counts 0.
        /// </summary>
        private List<string> GetPlayers(string group, string player)
        {
            List<string> res = new List<string>();
            try
            {
                PlayerService service = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;

                IList<PlayerModel> list=null;
                if (group == "0")
                    list = service.FindByCode(player);
                else
                {
                    var groups = GetGroupIdByCode(group);
                    list = service.FindByGroup(groups);
                }

                List<string> macs = new List<string>();
                foreach (PlayerModel model in list)
                    macs.Add(model.DeviceId);

                return macs;
            }
            catch 
            {
                return new List<string>();
            }
        }
        /// <summary>
        /// Collects the Id of every group matching the code. On exception it returns an empty list,
        /// which is passed to FindByGroup unchanged.
        /// </summary>
        private List<string> GetGroupIdByCode(string code)
        { 
              try
            {
                GroupService service = ServiceManager.GetByType(typeof(GroupService)) as GroupService;

                IList<GroupModel> list= service.FindByCode(code);

                List<string> macs = new List<string>();
                foreach (GroupModel model in list)
                    macs.Add(model.Id);

                return macs;
            }
            catch 
            {
                return new List<string>();
            }
        }
        #endregion

        /// <summary>
        /// Ids missing from the online list are skipped without a call. Example: for ids A, B and
        /// C, with A and C online and only A's send returning true, the response is 1.
        /// </summary>
        private void SendProgram(string programName, List<string> macs)
        { 
             List<string> onlines= MediaServerTool.GetOnlinePlayers();
             int sum = 0;
             bool ok = false;
            foreach(string mac in macs)
            { 
                if(onlines.Contains(mac))
                {
		    ok=  MediaServerTool.EmergencyProgram(mac, programName);
                    if (ok)
                        sum++;
                }
            }
            System.Web.HttpContext.Current.Response.Write(sum);
        }
        /// <summary>
        /// Counts the same way as SendProgram: only online ids are tried, and the response gets the
        /// number of successful calls.
        /// </summary>
        private void Reboot(List<string> macs)
        {
            int sum = 0;
            bool ok = false;
            List<string> onlines = MediaServerTool.GetOnlinePlayers();
            foreach (string mac in macs)
            {
                if (onlines.Contains(mac))
                {
                      ok=MediaServerTool.Reboot(mac);
                      if (ok)
                          sum++;
                }
            }
            System.Web.HttpContext.Current.Response.Write(sum);
        }
        /// <summary>
        /// Counts the same way as Reboot, so an empty id list writes 0.
        /// </summary>
        private void Shutdown(List<string> macs)
        {
            int sum = 0;
            bool ok = false;
            List<string> onlines = MediaServerTool.GetOnlinePlayers();
            foreach (string mac in macs)
            {
                if (onlines.Contains(mac))
                {
                    ok = MediaServerTool.Shutdown(mac);
                    if (ok)
                        sum++;
                }
            }
            System.Web.HttpContext.Current.Response.Write(sum);
        }

    }
}
