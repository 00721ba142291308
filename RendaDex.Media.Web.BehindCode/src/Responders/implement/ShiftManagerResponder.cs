/*
 * Serves shift-scheduling requests. Process reads the action parameter, lowercases it, checks
 * CommonPermission and calls one handler per action. Each handler reads its inputs from
 * request.Params and resolves ShiftManagerService through ServiceManager. It answers through
 * ResponseWrite with a ResponseModel: First holds success, Second the payload, Third a total count
 * and Fourth an error text. Upload is the exception: it stores an image under a fresh ID, builds a
 * thumbnail and returns an anonymous object holding that thumbnail as a Base64 data URL.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Constant;
using RendaDex.Media.Constant.tools;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Model.DB;
using System.IO;


namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class ShiftManagerResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get { return "shiftmanager"; }
        }

        /// <summary>
        /// A missing or unknown action matches no case, so nothing is written to the response.
        /// </summary>
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            HttpSessionState session = HttpContext.Current.Session;

            String action = request.Params.Get("action");

            // Trimming and lowercasing mean " GetPage " selects getpage. A missing action stays
            // null and falls through the switch untouched.
            if (action != null)
            {
                action = action.Trim().ToLower();
            }

            switch (action)
            {
                case "getpage":
                    {
                        if (CheckPermission(CommonPermission, true))
                            GetPage(request, response);
                    }
                    break;
                case "add":
                    {
                        if (CheckPermission(CommonPermission, true))
                            Add(request, response);
                    }
                    break;
                case "modify":
                    {
                        if (CheckPermission(CommonPermission, true))
                            Modify(request, response);
                    }
                    break;
                case "delete":
                    {
                        if (CheckPermission(CommonPermission, true))
                            Delete(request, response);
                    }
                    break;
                case "getshiftbyweek":
                    {
                        if (CheckPermission(CommonPermission, true))
                            GetShiftByWeek(request, response);
                    }
                    break;
                case "upload":
                    {
                        if (CheckPermission(CommonPermission, true))
                            Upload(request, response);
                    }
                    break;
                case "getshiftbyid":
                    {
                        if (CheckPermission(CommonPermission, true))
                            GetShiftById(request, response);
                    }
                    break;
            }
        }

        /// <summary>
        /// Looks up one shift by the raw id parameter. Any service failure leaves Second unset and
        /// First false.
        /// </summary>
        private void GetShiftById(HttpRequest request, HttpResponse response)
        {
            ResponseModel rrm = new ResponseModel();
            string contentidstr = request.Params.Get("id");
            try
            {
                ShiftManagerService sds = ServiceManager.GetByType(typeof(ShiftManagerService)) as ShiftManagerService;
                ShiftManagerModel st = sds.GetShiftById(contentidstr);

                rrm.First = true;
                rrm.Second = st;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rrm.First = false;
            }
            ResponseWrite(rrm);
        }

        /// <summary>
        /// Handles only the first posted file. It saves the file under a new ID with its lowercased
        /// extension, writes a thumbnail beside it and replies with an anonymous object rather than
        /// a ResponseModel.
        /// </summary>
        private void Upload(HttpRequest request, HttpResponse response)
        {
            string tmpDir = "/opt/temp";
            ResourceService rs = ServiceManager.GetByType(typeof(ResourceService)) as ResourceService;
            bool UpLoadSucceed = false;
            string thumbontent = string.Empty;
            if (!UpLoadSucceed)
            {
                List<string> file = new List<string>();
                try
                {
                    // With no file posted this block is skipped. The final reply still reports
                    // success, carrying only the data URL prefix and an empty Base64 part.
                    if (request.Files.Count > 0)
                    {
                        HttpPostedFile hpfrom = request.Files[0];
                        // GetFileName drops any directory part the client sent. Only the extension
                        // survives, because the stored name is replaced below.
                        string fileName = Path.GetFileName(hpfrom.FileName);
                        string uuidname = IDHelper.NewID().ToString();
                        string extname = Path.GetExtension(fileName).ToLowerInvariant();
                        // The allowlist is checked after lowercasing, so "photo.JPG" passes as
                        // ".jpg". "photo.webp" is rejected before anything is written to disk.
                        if (Array.IndexOf(new[] { ".jpg", ".jpeg", ".png", ".gif", ".bmp" }, extname) < 0)
                        {
                            ResponseWrite(new { success = false, errMsg = "UploadFailed" });
                            return;
                        }
                        fileName = uuidname + extname;

                        string virtualDIR = tmpDir + "/" + fileName;
                        // MapPath turns the virtual folder into the physical directory that holds
                        // both the original and the thumbnail.
                        string realDIR = HttpContext.Current.Request.MapPath(tmpDir);

                        string fileSavePath = Path.Combine(realDIR, fileName);
                        hpfrom.SaveAs(fileSavePath);

                        string thumbPath = Path.Combine(realDIR, uuidname + ".thumb." + extname);
                        RendaDex.Media.Constant.tools.ImageHelper.GetPicThumbnail(fileSavePath, thumbPath, 300, 300, 100, false);

                        // The whole thumbnail file is read back and encoded, so the reply size
                        // follows the thumbnail, not the original upload.
                        thumbontent = Convert.ToBase64String(File.ReadAllBytes(thumbPath));

                        UpLoadSucceed = true;
                    }
                }
                catch (Exception ex)
                {
                    // Failures in saving, thumbnailing or reading end with the same failure object
                    // as a rejected extension.
                    nlog.Error(ex);
                    ResponseWrite(new { success = false, errMsg = "UploadFailed" });
                    return;
                }
            }
            ResponseWrite(new { success = true, str = "data:image/png;base64," + thumbontent });
        }

        /// <summary>
        /// Finds the shift for a terminal name and week, passing both parameters to the service as
        /// received. Add treats a null from this same lookup as no shift for that pair.
        /// </summary>
        private void GetShiftByWeek(HttpRequest request, HttpResponse response)
        {
            ResponseModel rrm = new ResponseModel();
            string week = request.Params.Get("week");
            string terminaltxt = request.Params.Get("terminal");
            try
            {
                ShiftManagerService sds = ServiceManager.GetByType(typeof(ShiftManagerService)) as ShiftManagerService;
                ShiftManagerModel st = sds.GetByWeekAndTerminalName(terminaltxt, week);
                rrm.First = true;
                rrm.Second = st;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rrm.First = false;
            }
            ResponseWrite(rrm);
        }

        /// <summary>
        /// Deletes the shifts named by ids, a JSON array of strings such as ["a1","b2"]. First
        /// carries the service's own result.
        /// </summary>
        private void Delete(HttpRequest request, HttpResponse response)
        {
            ResponseModel rrm = new ResponseModel();
            string ids = request.Params.Get("ids");
            try
            {
                ShiftManagerService sds = ServiceManager.GetByType(typeof(ShiftManagerService)) as ShiftManagerService;
                List<string> list = JsonHelper.DeserializeObject<List<string>>(ids);
                bool ok = sds.DeleteById(list);
                rrm.First = ok;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rrm.First = false;
            }
            ResponseWrite(rrm);
        }

        /// <summary>
        /// Replaces a shift with the JSON in data. Deserialization runs before the try, so
        /// malformed JSON throws out of the handler instead of producing a ResponseModel.
        /// </summary>
        private void Modify(HttpRequest request, HttpResponse response)
        {
            string datastr = request.Params.Get("data");
            string photo = request.Params.Get("photostr");
            ShiftManagerModel mt = JsonHelper.DeserializeObject<ShiftManagerModel>(datastr);
            ResponseModel rrm = new ResponseModel();
            try
            {
                // A missing photostr becomes an empty string, so the model passed to Modify never
                // carries a null Photo.
                mt.Photo = string.IsNullOrEmpty(photo) ? "" : photo;
                ShiftManagerService sds = ServiceManager.GetByType(typeof(ShiftManagerService)) as ShiftManagerService;
                bool ok = sds.Modify(mt);
                rrm.First = ok;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rrm.Second = false;
                rrm.Fourth = ex.Message;
            }
            ResponseWrite(rrm);
        }

        /// <summary>
        /// Paging defaults are page 1, start 0 and limit 1. Convert.ToInt32 throws on non-numeric
        /// text here, before the try, so such requests get no ResponseModel.
        /// </summary>
        private void GetPage(HttpRequest request, HttpResponse response)
        {
            String pageStr = string.Empty;
            int page = 1;
            pageStr = request.Params.Get("page");
            if (!String.IsNullOrEmpty(pageStr))
                page = Convert.ToInt32(pageStr);

            int start = 0;
            pageStr = request.Params.Get("start");
            if (!String.IsNullOrEmpty(pageStr))
                start = Convert.ToInt32(pageStr);

            int pagesize = 1;
            pageStr = request.Params.Get("limit");
            if (!String.IsNullOrEmpty(pageStr))
                pagesize = Convert.ToInt32(pageStr);

            ResponseModel mcrm = new ResponseModel();
            try
            {
                int totalCount = 0;
                ShiftManagerService pls = ServiceManager.GetByType(typeof(ShiftManagerService)) as ShiftManagerService;
                // FindPage fills totalCount through its out parameter. That count is returned in
                // Third alongside the page in Second.
                var list = pls.FindPage(start, pagesize, out totalCount);
                mcrm.First = true;
                mcrm.Second = list;
                mcrm.Third = totalCount;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                mcrm.First = false;
                mcrm.Fourth = ex.Message;
            }
            ResponseWrite(mcrm);
        }

        /// <summary>
        /// Creates a shift from the JSON in data and refuses a second shift for the same terminal
        /// name and week.
        /// </summary>
        private void Add(HttpRequest request, HttpResponse response)
        {
            ResponseModel rrm = new ResponseModel();
            string datastr = request.Params.Get("data");
            string photo = request.Params.Get("photostr");
            try
            {
                ShiftManagerModel mt = JsonHelper.DeserializeObject<ShiftManagerModel>(datastr);
                ShiftManagerService sds = ServiceManager.GetByType(typeof(ShiftManagerService)) as ShiftManagerService;
                var res = sds.GetByWeekAndTerminalName(mt.TerminalName, mt.Week);
                // A non-null lookup means the pair is taken. The translated schedulingexist text
                // is returned and Build is never called.
                if (res != null)
                {
                    rrm.First = false;
                    rrm.Fourth = tr("schedulingexist");
                    ResponseWrite(rrm);
                    return;
                }
                // Photo defaults to empty. The server then assigns CreateTime and a fresh ID,
                // overwriting any values sent in data.
                mt.Photo = string.IsNullOrEmpty(photo) ? "" : photo;
                mt.CreateTime = DateTime.Now;
                mt.ID = IDHelper.NewID().ToString();
                // First takes Build's result directly. Exceptions from deserialization, lookup or
                // Build land in the catch below with their message in Fourth.
                rrm.First = sds.Build(mt);
            }
            catch (Exception ex)
            {
                rrm.First = false;
                rrm.Fourth = ex.Message;
            }
            ResponseWrite(rrm);
        }
    }
}
