/*
 * Reads the "action" parameter of the current request, trims it and branches on its value through
 * a switch that has a single "listDirectory" case.
 */
using System;
using System.Web;
using System.Windows.Forms;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class GroupManagementResponder
    {
        /// <summary>
        ///分组管理响应器
        /// </summary>
        public GroupManagementResponder()
        {
        }

        public string ID
        {
            get
            {
                return "GroupManagementResponder";
            }
        }

        public void Process()
        {

            HttpRequest request = HttpContext.Current.Request;//请求对象
            HttpResponse response = HttpContext.Current.Response;//响应对象
            // Params merges the query string, form fields, cookies and server variables, so the
            // action can come from any of them.
            string action = request.Params.Get("action");//获得查询的动作
            // Trimming is skipped when the parameter is absent; a null action matches no case and
            // leaves the switch.
            if (action != null)
            {
                action = action.Trim();
            }
            // Matching is exact and case-sensitive after trimming, so " listDirectory " matches
            // but "ListDirectory" does not.
            switch (action)
            {
                case "listDirectory":
                    {
                    }
                    break;
            }
        }

        private void ListGroup(HttpRequest request,
                HttpResponse response)
        {
        }

        private void AddGroup(HttpRequest request,
                HttpResponse response)
        {
        }

        private void DeleteGroup(HttpRequest request,
                HttpResponse response)
        {

        }

        private void UpdateGroup(HttpRequest request, HttpResponse response)
        {

        }


    }

}
