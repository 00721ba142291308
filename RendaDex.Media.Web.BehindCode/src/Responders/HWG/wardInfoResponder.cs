/*
 * Serves the "wardInfo" endpoint, which supplies name and value pairs for a ward information
 * display. It also defines a DistinctBy extension. Process sends every action to
 * LoadWardInformation, including a missing one. That method reads rows for a DeviceId from
 * WardInformationDAL, copies the non-null rows into new WardInformationModel pairs and writes a
 * WardInformationViewModel. InitCallWord performs the same placeholder substitution as
 * WardPatiInfoResponder.InitCallWord.
 */
using RendaDex.Media.Model;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Web.BehindCode;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Runtime.Serialization.Json;
using System.Web;
using System.Web.Script.Serialization;
using WIT120.HWG.Model;
using WIT120.HWG.Server.BLL;
using WIT120.HWG.Server.DAL;
using WIT120.HWG.Server.CallInterface;
using WIT120.HWG.Server.Common;
using System.Collections;
using RendaDex.Media.Serialization;




namespace RendaDex.Media.Web.BehindCode.Responders.HWG
{
    /// <summary>
    /// Inside this namespace the simple name Enumerable refers to this class before
    /// System.Linq.Enumerable. Extension methods from System.Linq still resolve through the using
    /// directive.
    /// </summary>
    public static class Enumerable
    {
        /// <summary>
        /// Runs lazily and yields the first element for each key in source order, using TKey's
        /// default equality comparer. For keys A, B, A it yields the first two elements only. Each
        /// enumeration starts with a new set.
        /// </summary>
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            HashSet<TKey> seenKeys = new HashSet<TKey>();
            foreach (TSource element in source)
            {
                if (seenKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }
    }

    public class wardInfoResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get
            {
                return "wardInfo";
            }
        }

        public enum ExchangeQueueType
        {
            /// <summary>
            /// 队列数据
            /// </summary>
            QueueData = 1,
            /// <summary>
            /// 药房队列
            /// </summary>
            Pharmacy = 2,
            /// <summary>
            /// 科室队列
            /// </summary>
            ClinicRoom = 3,
            /// <summary>
            /// 预约信息数据
            /// </summary>
            Schedule = 4,
            /// <summary>
            /// 手术排班
            /// </summary>
            Surgery = 5,
            /// <summary>
            /// 病房
            /// </summary>
            Word_Area = 6,
        }

        private List<MTerminal> MTerminalList = new List<MTerminal>();
        WardInformationDAL OWiDal = new WardInformationDAL();


        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            string action = request.Params.Get("action");
            string Type = request.Params.Get("Type");


            // The default case makes "styleA", any other action and a missing action behave the
            // same way.
            switch (action)
            {
                case "styleA":
                    LoadWardInformation(request, response);
                    break;
                default:
                    LoadWardInformation(request, response);
                    break;
            }
        }

        #region 病区信息

        /// <summary>
        /// 加载病区信息
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void LoadWardInformation(HttpRequest request, HttpResponse response)
        {
            string DeviceId = request.Params.Get("DeviceId");
            ResponseModel responseModel = new ResponseModel();
            WardInformationViewModel wardInformationViewModel = new WardInformationViewModel();

            try
            {
                List<WardInformationModel> wardInformationModelList = new List<WardInformationModel>();

                // The DeviceId string is passed to the DAL unchanged, and the result is
                // materialized with ToList.
                List<WardInformationModel> wardInformationModel = OWiDal.GetWardInformation(DeviceId).ToList();

                if (wardInformationModel != null || wardInformationModel.Count > 0)
                {
                    foreach (var x in wardInformationModel)
                    {
                        if (x == null)
                        {
                            continue;
                        }
                        // Only the name and value are carried over, and a null source row is
                        // skipped.
                        wardInformationModelList.Add
                        (
                            new WardInformationModel
                            (
                                x.wardInfoName,
                                x.wardInfoValue
                            )
                        );
                    }
                }

                //病区信息
                wardInformationViewModel.setQueueDataList(wardInformationModelList);
            }
            catch (Exception ex)
            {
                // The message includes the inner exception's message when there is one. The
                // exception is then rethrown, so nothing is written for a failed load.
                responseModel.Fourth = ex.Message + "," + (ex.InnerException != null ? ex.InnerException.Message : "");
                responseModel.First = false;
                throw ex;
            }

            ResponseWrite(wardInformationViewModel);
        }
        #endregion

        /// <summary>
        /// Removes tags unless keepTag is set, then replaces the literal markers {0} to {5} in
        /// order. {3} receives docName followed by "医生处", and a marker inside an earlier value is
        /// replaced again.
        /// </summary>
        public static string InitCallWord(string word, string RscType, string printNum, string patiName, string roomName, string docName, string action, bool keepTag)
        {

            if (!keepTag)
            {
                word = Regex.Replace(word, @"<.*?>", "");
            }

            word = word.Replace("{0}", printNum);
            word = word.Replace("{1}", patiName);
            word = word.Replace("{2}", roomName);
            word = word.Replace("{3}", docName + "医生处");
            word = word.Replace("{4}", action);
            word = word.Replace("{5}", RscType);
            return word;
        }
    }
}
