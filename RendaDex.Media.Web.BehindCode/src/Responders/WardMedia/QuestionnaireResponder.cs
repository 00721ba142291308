/*
 * Serves the questionnaire actions: paged listing, adding, editing, reading, state changes by id
 * list, publishing, approval, approval remarks, statistics and ordering. Process lowercases the
 * action parameter and calls one handler. Each handler reads its request parameters, calls a new
 * QuestionnaireService instance, and writes a ResponseModel. In that model, First marks success,
 * Second carries the result, Third a row count and Fourth a message. Every handler catches its own
 * exceptions, logs them through nlog and returns the message, so a malformed parameter is reported
 * as First false instead of escaping. Handlers that record who made a change take the user from
 * the session key USER.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Security.Authentication;
using System.Web;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.DB.WM;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Service;
using RendaDex.Media.Serialization;
using System.Net.NetworkInformation;
using RendaDex.Media.Model;

namespace RendaDex.Media.Web.BehindCode.Responders.WardMedia
{
    public class QuestionnaireResponder : BaseResponder, IResponder
    {

        /// <summary>
        /// 跳过登录验证
        /// </summary>
        /// <returns></returns>
        public override bool CheckLoginOrNot()
        {
            // Returns true for every action. DbUpgradeResponder returns this same value for all of
            // its actions except getcurrentdbversion.
            return true;
        }

        /// <summary>
        /// 响应ID
        /// </summary>
        public string ID
        {
            get { return "QuestionnaireResponder"; }
        }

        /// <summary>
        /// 响应处理人
        /// </summary>
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            // The action must be present, because ToLower is called on it directly. Case labels
            // must equal the lowercased action exactly, spelling included, such as
            // checkstatequestionaireinf and updatequestionaireorderno. An action not listed runs
            // no handler.
            string action = request.Params.Get("action").ToLower();

            switch (action)
            {
                case "getallwmquestionaireinfo":
                    getAllWmQuestionaireInfo(request, response);
                    break;
                case "updatequestionaireinfostate":
                    updateQuestionaireinfoState(request, response);
                    break;
                case "addquestionaireinfo":
                    addquestionaireinfo(request, response);
                    break;
                case "updatequestionaireinfo":
                    updateQuestionaireinfo(request, response);
                    break;
                case "getquestionaireinfo":
                    getQuestionaireinfo(request, response);
                    break;
                case "statisticsquestionaireinfo":
                    statisticsQuestionaireinfo(request, response);
                    break;
                case "publishquestionaireinfostate":
                    publishQuestionaireInfostate(request, response);
                    break;
                case "checkstatequestionaireinf":
                    checkStateQuestionaireinf(request, response);
                    break;
                case "getquestionoptioncheckword":
                    getQuestionOptionCheckWord(request, response);
                    break;

                case "updatequestionaireorderno":
                    updateQuestionnaireOrderNo(request, response);
                    break;
                
                default:
                    break;
            }
        }

        /// <summary>
        /// 获取问卷信息
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void getAllWmQuestionaireInfo(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseModel = new ResponseModel();
            try
            {
                string questionaireName = request.Params["questionaireName"];
                // A value of 0 for checkState or state becomes an empty string. Any other value
                // passes through unchanged, including a missing one, which stays null.
                string checkState = (request.Params["checkState"] == "0") ? "" : request.Params["checkState"];
                string state = (request.Params["state"] == "0") ? "" : request.Params["state"];
                string owardName = request.Params["owardName"];
                // start and limit are required integers. int.Parse throws on a missing or
                // non-numeric value, and the catch reports it.
                int start = int.Parse(request.Params["start"]);
                int limit = int.Parse(request.Params["limit"]);

                // A name that is null, empty or only whitespace becomes an empty string, so the
                // service never receives null for these two filters.
                questionaireName = (!string.IsNullOrEmpty(questionaireName) && !string.IsNullOrWhiteSpace(questionaireName)) ? questionaireName : "";
                owardName = (!string.IsNullOrEmpty(owardName) && !string.IsNullOrWhiteSpace(owardName)) ? owardName : "";
                int totalRows;
                QuestionnaireService questionnaireService = new QuestionnaireService();
                responseModel.First = true;
                // The same call fills totalRows through its out parameter. The count is returned
                // in Third, next to the page of rows in Second.
                responseModel.Second = questionnaireService.GetAllWmQuestionaireInfo(start, limit, out totalRows, questionaireName, owardName, checkState, state);
                responseModel.Third = totalRows;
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
        /// 修改问卷状态(开启,停用,删除问卷状态)
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void updateQuestionaireinfoState(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseModel = new ResponseModel();
            try
            {
                // ids must be a JSON array of strings, and the service receives the whole list in
                // one call. Second is set to true whenever no exception occurs.
                List<string> ids = JsonHelper.DeserializeObject<List<string>>(request.Params["ids"]);
                QuestionnaireService questionnaireService = new QuestionnaireService();
                questionnaireService.updatequestionaireinfoState(ids);
                responseModel.First = true;
                responseModel.Second = true;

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
        /// 添加问卷信息
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void addquestionaireinfo(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseModel = new ResponseModel();
            try
            {
                // data carries the whole questionnaire as JSON. The session user goes to the
                // service with it and is null when the session has none.
                QuestionaireModel questionaireModel = JsonHelper.DeserializeObject<QuestionaireModel>(request.Params["data"]);

                UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;

                QuestionnaireService questionnaireService = new QuestionnaireService();
                questionnaireService.addQuestionaireinfo(questionaireModel,userModel);

                responseModel.First = true;
                responseModel.Second = true;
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
        /// 修改问卷信息
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void updateQuestionaireinfo(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseModel = new ResponseModel();
            try
            {
                QuestionaireModel questionaireModel = JsonHelper.DeserializeObject<QuestionaireModel>(request.Params["data"]);

                UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;

                QuestionnaireService questionnaireService = new QuestionnaireService();
                // Works like addquestionaireinfo, but the deserialized model and session user go
                // to the update method of the service.
                questionnaireService.updateQuestionaireinfo(questionaireModel,userModel);

                responseModel.First = true;
                responseModel.Second = true;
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
        /// 获取问卷信息
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void getQuestionaireinfo(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseModel = new ResponseModel();
            try
            {
                string questionaireinfoId = request.Params["questionaireinfoId"];
                QuestionnaireService questionnaireService = new QuestionnaireService();
                QuestionaireModel questionaireModel = new QuestionaireModel();
                // The service result replaces the model created on the line above, so Second holds
                // whatever the service returns for this id.
                questionaireModel = questionnaireService.getQuestionaireinfo(questionaireinfoId);

                responseModel.First = true;
                responseModel.Second = questionaireModel;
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
        /// 统计问卷接口
        /// </summary>
        public void statisticsQuestionaireinfo(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseModel = new ResponseModel();
            try
            {
                string questionaireinfoId = request.Params["questionaireinfoId"];
                // The time range and ward code are not parsed or checked here; all four values go
                // to the service as the raw request strings.
                string starttime = request.Params["starttime"];
                string endtime = request.Params["endtime"];
                string wardcode = request.Params["wardcode"];
                QuestionnaireService questionnaireService = new QuestionnaireService();
                QuestionaireModel questionaireModel = new QuestionaireModel();
                questionaireModel = questionnaireService.statisticsQuestionaireinfo(questionaireinfoId, starttime, endtime,wardcode);

                responseModel.First = true;
                responseModel.Second = questionaireModel;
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
        /// 发布问卷信息
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void publishQuestionaireInfostate(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseModel = new ResponseModel();
            try
            {
                string questionaireinfoId = request.Params["questionaireinfoId"];
              
                // Convert.ToInt32 returns 0 for a missing state and throws on non-numeric text.
                int state = Convert.ToInt32(request.Params["state"]);

                QuestionnaireService questionnaireService = new QuestionnaireService();
                UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;
                // On success, Fourth carries the string returned by the service, so Fourth is not
                // only an error text. First tells the two cases apart.
                responseModel.Fourth = questionnaireService.publishQuestionaireInfostate(questionaireinfoId, state, userModel);
                responseModel.First = true;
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
        /// Records an approval decision by passing the numeric checkState, the free-text checkWord
        /// and the session user to the service. A missing checkState becomes 0 through
        /// Convert.ToInt32.
        /// </summary>
        public void checkStateQuestionaireinf(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseModel = new ResponseModel();
            try
            {
                string questionaireinfoId = request.Params["questionaireinfoId"];
                int checkState = Convert.ToInt32(request.Params["checkState"]);
                string checkWord = request.Params["checkWord"];

                QuestionnaireService questionnaireService = new QuestionnaireService();
                UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;
                questionnaireService.checkStateQuestionaireinf(questionaireinfoId, checkState, checkWord, userModel);
                responseModel.First = true;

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
        /// 获取题目审批说明
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void getQuestionOptionCheckWord(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseModel = new ResponseModel();
            try
            {
                string questionaireinfoId = request.Params["questionaireinfoId"];
               

                QuestionnaireService questionnaireService = new QuestionnaireService();
              
                // Second holds the service result for the given questionnaire id, and First is set
                // only after the call returns.
                responseModel.Second = questionnaireService.getQuestionOptionCheckWord(questionaireinfoId);
                responseModel.First = true;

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
        /// 更新问卷排序
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void updateQuestionnaireOrderNo(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseModel = new ResponseModel();
            try
            {
                string questionaireinfoId = request.Params["questionaireinfoId"];
                // orderNo is passed on as a string, without parsing, together with the id and the
                // session user.
                string orderNo = request.Params["orderNo"];

                QuestionnaireService questionnaireService = new QuestionnaireService();
                UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;
                questionnaireService.updateQuestionnaireOrderNo(questionaireinfoId, orderNo, userModel);
                responseModel.First = true;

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
