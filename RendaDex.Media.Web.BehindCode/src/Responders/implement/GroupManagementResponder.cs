/*
 * Declares the same ID and Process members as the responders but neither inherits BaseResponder
 * nor implements IResponder. Process reads and trims the action parameter, but its only case,
 * listDirectory, does nothing. The group methods have empty bodies, so no request gets a response.
 */
using System;
using System.Web;
using RendaDex.Media.Model.Web;
using System.Web.UI;
using RendaDex.Media.Service;
using RendaDex.Media.Serialization;
using RendaDex.Media.Model.File;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /**
     * 用途：组织管理控制器
     */
    public class GroupManagementResponder
    {

        #region IResponder Members

        public string ID
        {
            get { return "GroupManagementResponder"; }
        }
       

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            string action = request.Params.Get("action");
            // The null check is needed because Trim on a null string throws; a null action simply
            // matches no case.
            if (null != action)
            {
                action = action.Trim();
            }

            switch (action)
            {
                case "listDirectory":
                    
                    break;
            }
        }

        #endregion

        #region Private function


        private void ListGroup(HttpRequest request, HttpResponse response)
        {
             
        }

        private void AddGroup(HttpRequest request, HttpResponse response)
        {
           
        }

        private void DeleteGroup(HttpRequest request, HttpResponse response)
        {
           
        }

        private void UpdateGroup(HttpRequest request, HttpResponse response)
        {
            
        }

        #endregion


    }
}
