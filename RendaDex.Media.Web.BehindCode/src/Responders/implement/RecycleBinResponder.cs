/*
 * Serves recycle-bin requests over HTTP, choosing a handler from the "action" request parameter,
 * and each handler reports back through a ResponseModel passed to ResponseWrite. Read turns a JSON
 * filter into a parameterized where clause and returns one page of bin entries with a total count.
 * Undo and Delete both look up the selected entries first so their names can go into the action
 * log, then remove the bin rows and log the action under the session user. Undo makes only that
 * bin-service call. Delete first asks the bin service which resource and program ids the entries
 * cover, erases resource files and their side artifacts from disk, deletes the resource and
 * program rows and the programs' timeline entries, and only then clears the bin rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.IO;
using System.Data.Common;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Constant;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.File;
using RendaDex.Media.Service;
using RendaDex.Media.Serialization;
using RendaDex.Media.Web.BehindCode.Utility;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class RecycleBinResponder : BaseResponder, IResponder
    {
        #region IResponder 成员

        public string ID
        {
            get { return "recyclebin"; }
        }

        /// <summary>
        /// Each service property asks ServiceManager for the instance on every access. Because it
        /// uses an "as" cast, it yields null rather than throwing if the registered object is not
        /// of that type.
        /// </summary>
        public RecycleBinService recycleBinService
        {
            get
            {
                return ServiceManager.GetByType(typeof(RecycleBinService)) as RecycleBinService;
            }
        }

        public ResourceService resourceService
        {
            get { return ServiceManager.GetByType(typeof(ResourceService)) as ResourceService; }
        }

        public ProgramService programService
        {
            get
            {
                return ServiceManager.GetByType(typeof(ProgramService)) as ProgramService;
            }
        }

        public TimeLineService timeLineService
        {
            get
            {
                return ServiceManager.GetByType(typeof(TimeLineService)) as TimeLineService;
            }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // The action is trimmed and lower-cased, so " Read" routes to Read. A missing or
            // unrecognised action matches no case, and nothing is written to the response.
            string strAction = request.Params.Get("action");
            if (strAction != null)
            {
                strAction = strAction.Trim().ToLower();
            }
            switch (strAction)
            {
                case "read":
                    Read(request, response);
                    break;
                case "undo":
                    Undo(request, response);
                    break;
                case "delete":
                    Delete(request, response);
                    break;
            }
        }
        #endregion

        private void Read(HttpRequest request, HttpResponse response)
        {
            string param = string.Empty;
            string filter = string.Empty;
            List<DbParameter> parms = new List<DbParameter>();
            param = request.Params.Get("filter");
            // filter: a JSON array of {property, value}, each a column of the bin's list and the value it must equal
            if (!string.IsNullOrEmpty(param))
            {
                foreach (JToken item in JArray.Parse(param))
                {
                    string property = (string)item["property"];
                    // Entries are skipped when the value is absent or the property is not purely
                    // ASCII letters. The property name is pasted into the SQL text, while the
                    // value always travels as a parameter. For example,
                    // [{"property":"Type","value":"video"},{"property":"Name","value":"a"}] yields
                    // "rb.`Type` = @filter0 and rb.`Name` = @filter1".
                    if (item["value"] == null || string.IsNullOrEmpty(property) || !Regex.IsMatch(property, "^[A-Za-z]+$"))
                        continue;
                    // The parameter suffix is read from parms.Count before the Add on the next
                    // line. This keeps the name in the clause and the added parameter in step: the
                    // first kept entry is @filter0, the second @filter1.
                    filter += (filter.Length > 0 ? " and " : string.Empty) + "rb.`" + property + "` = @filter" + parms.Count;
                    parms.Add(RendaDex.DBUtility.DbHelper.MakeInParameter("@filter" + parms.Count, (string)item["value"]));
                }
            }
            // If start or limit are not sent, they default to 0 and 1. Convert.ToInt32 throws on
            // non-numeric text, and these conversions sit outside the try block below.
            int start = 0;
            param = request.Params.Get("start");
            if (!string.IsNullOrEmpty(param))
                start = Convert.ToInt32(param);
            int limit = 1;
            param = request.Params.Get("limit");
            if (!string.IsNullOrEmpty(param))
                limit = Convert.ToInt32(param);

            string sortField = string.Empty;
            string direction = string.Empty;
            // FindSorter splits the raw "sort" parameter into a field name and a direction, passed
            // through unchanged to PageFind.
            FindSorter(request.Params.Get("sort"), out sortField, out direction);

            ResponseModel responseModel = new ResponseModel();
            try
            {
                int total = 0;
                // PageFind fills total by reference. The response carries the success flag in
                // First, the rows in Second, the count in Third, and an error message in Fourth on
                // failure.
                IList<RecycleBinModel> resources = recycleBinService.PageFind(start, limit, sortField, direction, filter, ref total, parms.ToArray());
                responseModel.First = true;
                responseModel.Second = resources;
                responseModel.Third = total;
            }
            catch (Exception err)
            {
                nlog.Error(err);
                responseModel.First = false;
                responseModel.Fourth = err.Message;
            }
            ResponseWrite(responseModel);
        }

        private void Undo(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            ResponseModel responseModel = new ResponseModel();
            try
            {
                // "data" is a JSON array of bin entry ids as strings. A null or empty list skips
                // the name lookup, leaving objNames empty in the log.
                List<string> ids = JsonHelper.DeserializeObject<List<string>>(data);
                string objNames = string.Empty;
                if (ids != null && ids.Count > 0)
                {
                    // Each id is bound as its own parameter by position. For example, ["7","9"]
                    // gives " rb.id in (@id0,@id1)" with @id0="7" and @id1="9".
                    string filter = string.Format(" rb.id in ({0})", string.Join(",", ids.Select((id, i) => "@id" + i)));
                    int total = 0;
                    IList<RecycleBinModel> rbs = recycleBinService.PageFind(-1, -1, string.Empty, string.Empty, filter, ref total, ids.Select((id, i) => RendaDex.DBUtility.DbHelper.MakeInParameter("@id" + i, id)).ToArray());
                    if (rbs != null && rbs.Count > 0)
                        objNames = string.Join(",", rbs.Select(i => i.Name));
                }

                // This runs even when ids is null or empty, and its boolean result alone decides
                // success. Success requires a USER entry in the session, since Account and Name
                // are read from it.
                bool bRet = recycleBinService.Delete(ids);
                if (bRet)
                {
                    responseModel.First = true;
                    UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;

                    this.recycleBinService.AddActionLog(new ActionLogModel()
                    {
                        Actions = Translate("Undo Recycle Bin") + ": " + objNames,
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "programLog",
                        Account = userModel.Account,
                        UserName = userModel.Name
                    });
                }
                else
                {
                    responseModel.First = false;
                    responseModel.Fourth = "undo error";
                }
            }
            catch (Exception err)
            {
                nlog.Error(err);
                responseModel.First = false;
                responseModel.Fourth = err.Message;
            }
            ResponseWrite(responseModel);
        }

        private void Delete(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            ResponseModel responseModel = new ResponseModel();
            try
            {
                List<string> ids = JsonHelper.DeserializeObject<List<string>>(data);
                string objNames = string.Empty;
                if (ids != null && ids.Count > 0)
                {
                    string filter = string.Format(" rb.id in ({0})", string.Join(",", ids.Select((id, i) => "@id" + i)));
                    int total = 0;
                    IList<RecycleBinModel> rbs = recycleBinService.PageFind(-1, -1, string.Empty, string.Empty, filter, ref total, ids.Select((id, i) => RendaDex.DBUtility.DbHelper.MakeInParameter("@id" + i, id)).ToArray());
                    if (rbs != null && rbs.Count > 0)
                        objNames = string.Join(",", rbs.Select(i => i.Name));
                }

                // GetDelIds fills these two lists with the resource ids and program ids that the
                // selected bin entries refer to. Files and rows are removed for those ids before
                // the bin rows themselves.
                List<long> resourceIds = new List<long>();
                List<string> progIds = new List<string>();
                recycleBinService.GetDelIds(ids, ref resourceIds, ref progIds);

                if (resourceIds.Count > 0)
                {
                    List<string> files = resourceService.GetFilesByIds(resourceIds);
                    string filePath = string.Empty;
                    string delFile = string.Empty;
                    foreach (string s in files)
                    {
                        if (!string.IsNullOrEmpty(s))
                        {
                            // The stored path is mapped to a physical path. The file and each side
                            // artifact beside it are checked for existence before deletion, so
                            // missing ones are simply skipped.
                            filePath = HttpContext.Current.Server.MapPath(s);
                            if (File.Exists(filePath))
                                File.Delete(filePath);

                            //.convert
                            delFile = filePath + ".convert";
                            // The ".convert" artifact is a directory and is deleted recursively
                            // with its contents. The ".hash" and two preview artifacts are single
                            // files.
                            if (Directory.Exists(delFile))
                                Directory.Delete(delFile, true);
                            //.hash
                            delFile = filePath + ".hash";
                            if (File.Exists(delFile))
                                File.Delete(delFile);
                            //.preview.jpg
                            delFile = filePath + ".preview.jpg";
                            if (File.Exists(delFile))
                                File.Delete(delFile);
                            //.preview.flv
                            delFile = filePath + ".preview.flv";
                            if (File.Exists(delFile))
                                File.Delete(delFile);
                        }
                    }
                    // Resource rows are deleted only after their files have been removed from
                    // disk.
                    resourceService.Delete(resourceIds);
                }

                if (progIds.Count > 0)
                {
                    // Timeline entries for these programs are deleted only when DeleteByIDSet
                    // reports success. The local variable shadows the property of the same name
                    // and performs the same lookup.
                    bool isSucceed = programService.DeleteByIDSet(progIds);

                    if (isSucceed)
                    {
                        TimeLineService timeLineService = ServiceManager.GetByType(typeof(TimeLineService)) as TimeLineService;
                        timeLineService.DeleteByPrograms(progIds);
                    }
                }

                // The bin rows are cleared last. If any earlier file or service step throws,
                // control jumps to the catch block, so the bin rows remain and the error message
                // is returned.
                bool bRet = recycleBinService.Delete(ids);
                if (bRet)
                {
                    responseModel.First = true;
                    UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;

                    this.recycleBinService.AddActionLog(new ActionLogModel()
                    {
                        Actions = Translate("Delete Recycle Bin") + ": " + objNames.ToString(),
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "programLog",
                        Account = userModel.Account,
                        UserName = userModel.Name
                    });
                }
                else
                {
                    responseModel.First = false;
                    responseModel.Fourth = "delete error";
                }
            }
            catch (Exception err)
            {
                nlog.Error(err);
                responseModel.First = false;
                responseModel.Fourth = err.Message;
            }
            ResponseWrite(responseModel);
        }
    }
}
