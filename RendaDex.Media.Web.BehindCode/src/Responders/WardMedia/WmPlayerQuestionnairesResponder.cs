/*
 * Handles questionnaires on ward media players: it lists those for a device, fetches one by
 * QuestionnaireId and stores submitted answers. Every handler gets WmPlayerQuestionnairesService
 * from ServiceManager. The two read actions return their data in a wrapper in Second of a
 * ResponseModel. The two submit actions deserialize a JSON body from a request parameter and store
 * its answer list only when the list is present. The first submit action replies with a
 * ResultModel instead of a ResponseModel, so clients read Flag and Text for it.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Model.DB.WM.Player;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;

namespace RendaDex.Media.Web.BehindCode.Responders.WardMedia
{
    public class WmPlayerQuestionnairesResponder:BaseResponder,IResponder
    {
        public string ID
        {
            get { return "WardMediaQuestionnaire"; }
        }

        public void Process()
        {

            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // Actions are matched by lower-cased name. submitquestionnaireanswer and
            // submitquestionnaireanswer2 are separate exact cases, and neither matches the other.
            string method = request.Params.Get("action").ToLower();
            switch (method)
            {
                ///问卷调查列表
                case "getquestionnaires":
                    GetInterfaceQuestionnaires(request, response);
                    break;
                ///问卷调查详情
                case "getquestionnairedetail":
                    GetInterfaceQuestionnaire(request, response);
                    break;
                ///问卷调查回答
                case "submitquestionnaireanswer":
                    GetInterfaceAnswer(request, response);
                    break;
                ///人口数据问卷调查回答
                case "submitquestionnaireanswer2":
                    GetInterfaceAnswer2(request, response);
                    break;
            }

        }

        #region 问卷调查列表

        private void GetInterfaceQuestionnaires(HttpRequest request, HttpResponse response)
        {
            InterfaceQuestionnaires interfaceQuestionnaires = new InterfaceQuestionnaires();
            ResponseModel res = new ResponseModel();
            try
            {
                //step1
                string deviceId = request.Params["DeviceId"];
                //step2
                var service = ServiceManager.GetByType(typeof(WmPlayerQuestionnairesService)) as WmPlayerQuestionnairesService;
                // The service's list is sent as QuestionnaireList inside the wrapper; of the two
                // read handlers, only this one also sets Success.
                List<Questionnaire> list = service.getQuestionnaireList(deviceId);

                //step3.返回
                interfaceQuestionnaires.QuestionnaireList = list;
                res.First = true;
                res.Second = interfaceQuestionnaires;
                res.Success = true;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                res.First = false;
                res.Fourth = ex.Message;
            }
            ResponseWrite(res);
        }
        #endregion

        #region  问卷调查详情

        private void GetInterfaceQuestionnaire(HttpRequest request, HttpResponse response)
        {
            InterfaceQuestionnaire interfaceQuestionnaire = new InterfaceQuestionnaire();
            ResponseModel res = new ResponseModel();
            try
            {
                //step1
                string deviceId = request.Params["DeviceId"];
                string questionnaireId = request.Params["QuestionnaireId"];
                //step2
                var service = ServiceManager.GetByType(typeof(WmPlayerQuestionnairesService)) as WmPlayerQuestionnairesService;
                // The service takes questionnaireId first and deviceId second, the reverse of the
                // order in which they are read above.
                Questionnaire Questionnaire = service.GetInterfaceQuestionnaire(questionnaireId, deviceId);

                //step3.返回
                interfaceQuestionnaire.Questionnaire = Questionnaire;
                res.First = true;
                res.Second = interfaceQuestionnaire;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                res.First = false;
                res.Fourth = ex.Message;
            }
            ResponseWrite(res);
        }
        #endregion

        #region 问卷调查回答
        private void GetInterfaceAnswer(HttpRequest request, HttpResponse response)
        {
            InterfaceAnswer interfaceAnswer;
            ResponseModel res = new ResponseModel();
            ResultModel result = new ResultModel();
            try
            {
                //step1
                string deviceId = request.Params["DeviceId"];
                // The answer JSON comes from the InterfaceAnswer parameter. If deserialization
                // yields null, reading OptionIdList throws and the reply becomes Flag=false.
                interfaceAnswer = JsonHelper.DeserializeObject<InterfaceAnswer>(request.Params["InterfaceAnswer"]);
                List<string> lst = interfaceAnswer.OptionIdList;//答卷选项
                // When OptionIdList is null, nothing is stored, yet the reply still has Flag=true.
                if (lst != null)
                {
                    var service = ServiceManager.GetByType(typeof(WmPlayerQuestionnairesService)) as WmPlayerQuestionnairesService;
                    service.setInterfaceAnswer(lst, deviceId);
                }
                 
                result.Flag = true;
                res.First = true;
                res.Second = result;
                res.Success = true;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                res.First = false;
                res.Fourth = ex.Message;

                // On failure the ResultModel carries the message in Text with Flag=false; the
                // ResponseModel fields set beside it are not what the client receives.
                result.Text = ex.Message;
                result.Flag = false;
            }

            ResponseWrite(result);
        }
        #endregion

        #region 人口数据问卷调查回答

        private void GetInterfaceAnswer2(HttpRequest request, HttpResponse response)
        {
            InterfaceAnswer2 ftiface;
            ResponseModel res = new ResponseModel();
            try
            {
                //step1
                string deviceId = request.Params["DeviceId"];
                // The payload is read from the InterfaceAnswer2 parameter and holds AnswerModel
                // entries instead of plain option id strings.
                ftiface = JsonHelper.DeserializeObject<InterfaceAnswer2>(request.Params["InterfaceAnswer2"]);

                List<AnswerModel> lst = ftiface.AnswerList;//答卷选项
                if (lst != null)
                {
                    var service = ServiceManager.GetByType(typeof(WmPlayerQuestionnairesService)) as WmPlayerQuestionnairesService;
                    service.setInterfaceAnswer2(lst, deviceId);
                }

                // First=true and Success=true are the whole reply, with no Second, whether or not
                // an answer list was stored.
                res.First = true;
                res.Success = true;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                res.First = false;
                res.Fourth = ex.Message;
            }
            ResponseWrite(res);
        }
        #endregion
    }
}
