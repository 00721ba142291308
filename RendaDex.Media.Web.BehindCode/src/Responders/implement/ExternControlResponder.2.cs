/*
 * Sends remote commands to media players chosen by request parameters. Process resolves target
 * device ids from "group" and "player", then "controlType" picks reboot, shutdown or sending the
 * program named by "programName". GetPlayers finds players either directly by code or through
 * group codes via GetGroupIdByCode, and any lookup failure gives an empty target list. Each
 * command asks MediaServerTool for the online players, contacts only targets in that list, and
 * writes the count of accepted commands as plain text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RendaDex.Media.Model.Web;
using System.Web;
using System.Collections;
using RendaDex.Media.Web.BehindCode.Utility;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Service;
using RendaDex.Media.Constant;
using RendaDex.Media.NetWork;
using System.Web.SessionState;
using RendaDex.Media.Model;
using RendaDex.Media.Serialization;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class ExternControlResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get { return "externControl"; }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            string category = request.Params.Get("group");
            string organ = request.Params.Get("player");
            string type = request.Params.Get("controlType");
            string program = request.Params.Get("programName");

            // Targets are resolved before the switch, so the player lookup runs even when
            // controlType matches no case, and that case writes nothing.
            List<string> macs = GetPlayers(category, organ);

            switch (type)
            {
                case "reboot":
                    Reboot(macs);
                    break;
                case "shutdown":
                    Shutdown(macs);
                    break;
                case "send":
                    SendProgram(program, macs);
                    break;
            }
        }

        // group ＝ 0 代表在播放器中进行查询
        // group ＝ 1　代表在媒体设备分组中进行查询
        private List<string> GetPlayers(string group, string player)
        {
            List<string> macs = new List<string>();
            try
            {
                PlayerService service = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;

                // When group is "0", the player parameter is used as a player code. Any other
                // value, including null, ignores player and treats group as a group code; the
                // players of the matching groups are then collected.
                List<PlayerModel> players = null;

                // 根据code找设备
                if (group == "0")
                    players = service.FindByCode(player);
                else
                {
                    // 根据code找设备分组
                    List<string> groups = GetGroupIdByCode(group);

                    // 根据group找设备
                    players = service.FindByGroup(groups);
                }

                // Only DeviceId values are returned, and these are what the command methods
                // compare against the online list.
                List<string> results = new List<string>();
                foreach (PlayerModel m in players)
                    results.Add(m.DeviceId);
                return results;
            }
            catch
            {
                // Any lookup failure, including a null players list, becomes an empty list, so the
                // command later reports 0.
                return new List<string>();
            }
        }

        private List<string> GetGroupIdByCode(string code)
        {
            try
            {
                GroupService service = ServiceManager.GetByType(typeof(GroupService)) as GroupService;

                IList<GroupModel> models = service.FindByCode(code);

                List<string> results = new List<string>();

                foreach (GroupModel model in models)
                    results.Add(model.Id);

                return results;
            }
            catch
            {
                // On failure, an empty id list is passed on to FindByGroup.
                return new List<string>();
            }
        }

        private void SendProgram(string programName, List<string> macs)
        {
            // The online list is fetched once per request; targets missing from it are neither
            // contacted nor counted.
            List<string> onlineMacs = MediaServerTool.GetOnlinePlayers();
            int success = 0;
            bool flag = false;
            foreach (string p in macs)
            {
                if (onlineMacs.Contains(p))
                {
                    flag = MediaServerTool.EmergencyProgram(p, programName);
                    if (flag)
                        success++;
                }
            }

            // Writes only the number of players that accepted the program: for example, 2 when
            // five matched, three were online and two calls returned true.
            HttpContext.Current.Response.Write(success);
        }

        private void Reboot(List<string> macs)
        {
            int success = 0;
            bool flag = false;

            List<string> onlineMacs = MediaServerTool.GetOnlinePlayers();
            foreach (string p in macs)
            {
                if (onlineMacs.Contains(p))
                {
                    // Same pattern as SendProgram: only online targets are contacted, and success
                    // counts the calls that returned true.
                    flag = MediaServerTool.Reboot(p);
                    if (flag)
                        success++;
                }
            }

            HttpContext.Current.Response.Write(success);
        }

        private void Shutdown(List<string> macs)
        {
            int success = 0;
            bool flag = false;

            List<string> onlineMacs = MediaServerTool.GetOnlinePlayers();
            foreach (string p in macs)
            {
                if (onlineMacs.Contains(p))
                {
                    flag = MediaServerTool.Shutdown(p);
                    if (flag)
                        success++;
                }
            }

            HttpContext.Current.Response.Write(success);
        }
    }
}
