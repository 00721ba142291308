/*
 * Answers device requests about staff and service ratings. Process trims and lowercases the action
 * and routes logon, account lookup, password change and rating submission to their handlers. Each
 * handler reads plain request parameters, calls StaffService or EvaluateService from
 * ServiceManager, and writes one ResponseModel through ResponseWrite, with First as the success
 * flag and Fourth as the error text. Nothing here reads the session: devices identify themselves
 * by the deviceId parameter on each call, and every caught exception is also written to nlog.
 */
using System;
using System.Web;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Service;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Serialization;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class EvaluateResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get
            {
                return "EvaluateResponder";
            }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            string action = request.Params.Get("action");
            if (action != null)
            {
                action = action.Trim().ToLower();
            }
            switch (action)
            {
                case "logon":
                    Logon(request, response);
                    break;
                case "getaccountinfo":
                    GetAccountInfoByCode(request, response);
                    break;
                case "modifypassword":
                    ModifyPassword(request, response);
                    break;
                case "evaluate":
                    Evaluate(request, response);
                    break;
            }
        }

        /// <summary>
        /// 根据员工参数获取员工信息，并登陆对应的设备组
        /// </summary>
        public void Logon(HttpRequest request, HttpResponse response)
        {
            // The staff is looked up by account, password and device id together. Second is a
            // tuple of eight selected staff fields, so fields such as the password are not sent
            // back. Tuple.Create with eight values nests the last one, Star, inside Rest, so a
            // client finds Star there rather than as an eighth item.
            ResponseModel state = new ResponseModel();
            string account = request.Params.Get("account");
            string pwd = request.Params.Get("pwd");
            string deviceId = request.Params.Get("deviceId");
            try
            {
                StaffService service = ServiceManager.GetByType(typeof(StaffService)) as StaffService;
                StaffModel staff = service.FindByStaff(account, pwd, deviceId);
                state.First = true;
                state.Second = Tuple.Create(
                        staff.Id, staff.Code, staff.Name, staff.GroupId, staff.Job, staff.Photo, staff.Sex,
                        staff.Star);
            }
            catch (Exception e)
            {
                state.First = false;
                state.Fourth = e.Message;
                nlog.Error(e);
            }
            ResponseWrite(state, false);
        }
        /// <summary>
        /// 根据员工参数获取员工信息，并登陆对应的设备组
        /// </summary>
        public void GetAccountInfoByCode(HttpRequest request, HttpResponse response)
        {
            // Same reply shape as Logon. Here the staff is found through FindByCode using only the
            // account and the device id, with no password.
            ResponseModel state = new ResponseModel();
            string account = request.Params.Get("account");
            string deviceId = request.Params.Get("deviceId");
            try
            {
                StaffService service = ServiceManager.GetByType(typeof(StaffService)) as StaffService;
                StaffModel staff = service.FindByCode(account, deviceId);
                state.First = true;
                state.Second = Tuple.Create(
                        staff.Id, staff.Code, staff.Name, staff.GroupId, staff.Job, staff.Photo, staff.Sex,
                        staff.Star);
            }
            catch (Exception e)
            {
                state.First = false;
                state.Fourth = e.Message;
                nlog.Error(e);
            }
            ResponseWrite(state, false);
        }

        /// <summary>
        /// 评价服务
        /// </summary>
        public void Evaluate(HttpRequest request, HttpResponse response)
        {
            // Copies the rating parameters into an EvaluateModel without parsing or checking them,
            // so Score stays as the raw string sent. The account parameter becomes StaffCode,
            // counterno becomes WinNum, and ticket becomes QueueNumber. First is true whenever Add
            // returns without throwing.
            ResponseModel state = new ResponseModel();
            try
            {
                string DeviceId = request.Params.Get("deviceId");
                string GroupId = request.Params.Get("groupId");
                string Account = request.Params.Get("account");
                string WinNum = request.Params.Get("counterno");
                string QueueNumber = request.Params.Get("ticket");
                string BusinessTypeCode = request.Params.Get("businessTypeCode");
                string Score = request.Params.Get("score");
                string ScoreText = request.Params.Get("scoretext");
                string ClientTime = request.Params.Get("clientTime");

                EvaluateModel evaluateModel = new EvaluateModel();
                evaluateModel.DeviceId = DeviceId;
                evaluateModel.QueueNumber = QueueNumber;
                evaluateModel.StaffCode = Account;
                evaluateModel.GroupId = GroupId;
                evaluateModel.WinNum = WinNum;
                evaluateModel.BusinessTypeCode = BusinessTypeCode;
                evaluateModel.Score = Score;
                evaluateModel.ScoreText = ScoreText;
                nlog.Error("-------------------Evaluate");
                nlog.Error(JsonHelper.SerializeObject(evaluateModel));
                EvaluateService service = ServiceManager.GetByType(typeof(EvaluateService)) as EvaluateService;
                service.Add(evaluateModel);
                state.First = true;
            }
            catch (Exception e)
            {
                state.First = false;
                state.Fourth = e.ToString();
                nlog.Error(e);
            }
            ResponseWrite(state, false);
        }

        /// <summary>
        /// 修改密码
        /// </summary>
        public void ModifyPassword(HttpRequest request, HttpResponse response)
        {
            // Checks run cheapest first. The two new values must match, then the new value needs
            // at least three characters (ab is rejected, abc passes). Only after that is the old
            // password verified through FindByStaff. A null staff becomes a wrong-id-or-password
            // error. Otherwise the new password is set on the found model and First takes the
            // result of Modify.
            ResponseModel state = new ResponseModel();
            string account = request.Params.Get("account");
            string pwd = request.Params.Get("pwd");
            string newPwd = request.Params.Get("newPwd");
            string newConfirm = request.Params.Get("newPwdConfirm");
            string deviceId = request.Params.Get("deviceId");
            try
            {
                if (newPwd != newConfirm)
                    throw new Exception("两次密码输入不一致");
                if (newPwd.Length < 3)
                    throw new Exception("密码的长度必须大于3位");
                StaffService service = ServiceManager.GetByType(typeof(StaffService)) as StaffService;
                StaffModel staff = service.FindByStaff(account, pwd, deviceId);
                if (staff == null)
                    throw new Exception("工号或密码错误");
                staff.Password = newPwd;
                state.First = service.Modify(staff);
            }
            catch (Exception e)
            {
                state.First = false;
                state.Fourth = e.Message;
                nlog.Error(e);
            }
            ResponseWrite(state, false);
        }
    }
}
