/*
 * Serves user-card requests: listing cards, updating a card, adding a card and listing doctors.
 * Each handler gets UserCardService from ServiceManager by type. Unlike the other handlers here,
 * these catch blocks rethrow, so ResponseWrite runs only when the handler succeeds. The handlers
 * call ResponseWrite with true rather than false.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Model.DB.WM;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Web.BehindCode.Utility;
using RendaDex.Media.Model.DB.WM.Player.avc.UserCard;

namespace RendaDex.Media.Web.BehindCode.Responders.WardMedia
{
    public class UserCardResponder : BaseResponder, IResponder
    {

        #region BaseRespnder
        /// <summary>
        /// Returns true for every action of this responder.
        /// </summary>
        public override bool CheckLoginOrNot()
        {
            return true;
        }
        #endregion

        #region IResponder 成员

        public string ID
        {
            get { return "UserCard"; }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // Action names are matched exactly, in lower case. An unknown or missing action writes
            // no response.
            string act = request.Params.Get("action");

            switch (act)
            {
                //获取
                case "getallusercard":
                    GetALLUserCard(request, response);
                    break;
                //修改用户卡片
                case "updateusercard":
                    UpdateUserCard(request, response);
                    break;
                //增加用户卡片
                case "addusercard":
                    AddUserCard(request, response);
                    break;
                //获取医生
                case "getalldoctor":
                    GetALLDoctor(request, response);
                    break;
            }
        }
        #endregion

        #region 方法

        /// <summary>
        /// 获取全部用户卡片信息
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void GetALLUserCard(HttpRequest request, HttpResponse response)
        {
            ResponseModel res = new ResponseModel();
            try
            {
                // The raw "param" value is passed through as the name filter, without JSON
                // parsing.
                string name = request.Params["param"];
                // The list is stored on the interfaceUserCards object only so that the same list
                // can fill both Second and the Third count.
                interfaceUserCards userCards = new interfaceUserCards();
                UserCardService _service = (UserCardService)ServiceManager.GetByType(typeof(UserCardService));
                userCards.userCards = _service.GetAllUserCard(name);
                res.First = true;
                res.Second = userCards.userCards;
                // Third holds the number of cards returned, so the client gets the list and its
                // length together.
                res.Third = userCards.userCards.Count;
            }
            catch (Exception)
            {

                // The exception is rethrown unchanged and leaves Process, so no ResponseModel is
                // written for this request.
                throw;
            }
            ResponseWrite(res, true);
        }
        /// <summary>
        /// 修改用户卡片信息
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void UpdateUserCard(HttpRequest request, HttpResponse response)
        {
            ResponseModel res = new ResponseModel();
            try
            {
                UserCard user = JsonHelper.DeserializeObject<UserCard>(request.Params["data"]);
                UserModel _userMOdel = HttpContext.Current.Session["USER"] as UserModel;
                UserCardService _service = (UserCardService)ServiceManager.GetByType(typeof(UserCardService));
                // The update result and the session user both go to the service. First is whatever
                // boolean the service returns.
                res.First = _service.UpdateUserCard(user, _userMOdel);

            }
            catch (Exception)
            {

                throw;
            }
            ResponseWrite(res, true);
        }
        /// <summary>
        /// 增加用户卡片信息
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void AddUserCard(HttpRequest request, HttpResponse response)
        {
            ResponseModel res = new ResponseModel();
            try
            {
                UserCard user = JsonHelper.DeserializeObject<UserCard>(request.Params["data"]);
                UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;
                UserCardService _service = (UserCardService)ServiceManager.GetByType(typeof(UserCardService));
                
                //检查卡片是否已经存在
                if (_service.GetAllUserCard("").Where(a => a.cardNo == user.cardNo).Count() > 0)
                {
                    res.First = false;
                    // In this responder Success carries a message string rather than a boolean. On
                    // a duplicate it holds the duplicate-card message and First is false.
                    res.Success = "当前卡号已存在，卡号变更请选择修改！";
                }
                else
                {
                    // The add runs only when no existing card has the same number. First takes the
                    // service result, and Success gets the added message without checking that
                    // result.
                    res.First = _service.AddUserCard(user, userModel);
                    res.Success = "添加成功！";
                }

            }
            catch (Exception)
            {

                throw;
            }
            ResponseWrite(res, true);
        }


        /// <summary>
        /// 获取全部医生
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void GetALLDoctor(HttpRequest request, HttpResponse response)
        {
            ResponseModel res = new ResponseModel();
            try
            {
                string name = request.Params["param"];
                UserModel _userMOdel = HttpContext.Current.Session["USER"] as UserModel;
                UserCardService _service = (UserCardService)ServiceManager.GetByType(typeof(UserCardService));
                // The doctor list filtered by "param" goes into Second. First is set after the
                // call, so it is true only if the query returned without throwing.
                res.Second= _service.GetALLDoctor(name);
                res.First = true;
            }
            catch (Exception)
            {

                throw;
            }
            ResponseWrite(res, true);
        }

        #endregion


    }
}
