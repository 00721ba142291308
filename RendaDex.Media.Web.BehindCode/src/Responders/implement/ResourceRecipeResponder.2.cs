/*
 * Handles the resource-recipe web requests by mapping an "action" parameter to handlers that
 * create, modify, copy and delete recipes, and that save, delete, check and uncheck recipe items.
 * Every handler follows the same shape: it reads request parameters, gets a service from
 * ServiceManager, and stores the outcome in a ResponseModel. First holds success, Second the
 * payload, Third a user name where set, and Fourth an exception message. The model is written back
 * through ResponseWrite. Handlers that change data read the current user from the session key
 * "USER" and add a "resourcerecipelog" action log entry only when the service call succeeds. The
 * per-user item lookup also enriches each item with file date, size and media length, running
 * ffmpeg once per item.
 */
namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    using RendaDex.Media.Model.DB;
    using RendaDex.Media.Model.File;
    using RendaDex.Media.Model.Web;
    using RendaDex.Media.Service;
    using RendaDex.Media.Web.BehindCode.Utility;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Web;

    /// <summary>
    /// Web responder for recipe requests, selected through its ID and run through Process; the
    /// request and response come from HttpContext.Current rather than from arguments.
    /// </summary>
    public class ResourceRecipeResponder : BaseResponder, IResponder
    {
        /// <summary>
        /// Routing key that identifies this responder among the other IResponder implementations.
        /// </summary>
        public string ID
        {
            get
            {
                return "resourcerecipe";
            }
        }

        /// <summary>
        /// Calls exactly one private handler per request, and each handler writes its own response.
        /// </summary>
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // The action is lowercased, so matching ignores case. A missing action makes ToLower
            // throw before any handler runs, and an unknown action falls through the switch, so
            // nothing is written.
            string str = request.Params.Get("action").ToLower();
            switch (str)
            {
                case "findall":
                    this.FindAll(request, response);
                    break;
                case "create":
                    this.Create(request, response);
                    break;
                case "modify":
                    this.Modify(request, response);
                    break;
                case "delete":
                    this.Delete(request, response);
                    break;
                case "copy":
                    this.Copy(request, response);
                    break;
                case "findbyrecipeid":
                    this.FindItemsByRid(request, response);
                    break;
                case "saveitem":
                    this.SaveItem(request, response);
                    break;
                case "deleteitem":
                    this.DeleteItem(request, response);
                    break;
                case "checkitem":
                    this.CheckItem(request, response);
                    break;
                case "uncheckitem":
                    this.UncheckItem(request, response);
                    break;
                case "myrecipe":
                    this.FindMyRecipeByPid(request, response);
                    break;
                case "myitemsbypid":
                    this.FindMyItemsByPid(request, response);
                    break;
            }
        }

        /// <summary>
        /// Duplicates the recipe given by recipeId under a new name, together with all of its
        /// items. The copy is logged as a new recipe. A missing recipe gives First false and a
        /// fixed "not exist" message.
        /// </summary>
        private void Copy(HttpRequest request, HttpResponse response)
        {
            string str = request.Params.Get("recipeId");
            string str2 = request.Params.Get("name");
            ResponseModel item = new ResponseModel();
            try
            {
                ResourceRecipeService service = ServiceManager.GetByType(typeof(ResourceRecipeService)) as ResourceRecipeService;
                ResourceRecipeModel model = service.FindById(str);
                if (model != null)
                {
                    model.Name = str2;
                    // Clearing the Id, here and on every item, makes the service treat the copies
                    // as new rows and not as updates to the source recipe.
                    model.Id = string.Empty;
                    ResourceRecipeItemService service2 = ServiceManager.GetByType(typeof(ResourceRecipeItemService)) as ResourceRecipeItemService;
                    List<ResourceRecipeItemModel> list = service2.FindByRecipeId(str);
                    DateTime now = DateTime.Now;
                    DateTime time2 = new DateTime(1990, 1, 1);
                    UserModel model2 = HttpContext.Current.Session["USER"] as UserModel;
                    // Copied items lose their check status: CheckTime gets the 1990-01-01
                    // placeholder, State becomes "unchecked" and the checker id is cleared, so
                    // every item of the copy must be checked again.
                    foreach (ResourceRecipeItemModel model3 in list)
                    {
                        model3.Id = string.Empty;
                        model3.CheckTime = time2;
                        model3.State = "unchecked";
                        model3.CheckUserId = string.Empty;
                    }
                    // Recipe and items are passed together in one call, and that single flag
                    // decides both the response and whether a log entry is written.
                    bool flag = service.Copy(model, list);
                    item.First = flag;
                    item.Second = model;
                    if (flag)
                    {
                        service.AddActionLog(new ActionLogModel { Actions = Translate("New resource recipe") + ": " + model.Name, Ip = ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "resourcerecipelog", Account = model2.Account, UserName = model2.Name });
                    }
                }
                else
                {
                    item.First = false;
                    item.Fourth = "resource recipe not exist";
                }
            }
            catch (Exception exception)
            {
                item.First = false;
                item.Fourth = exception.Message;
            }
            // Reached on every path, including errors, so the client always gets a ResponseModel.
            base.ResponseWrite(item, false);
        }

        /// <summary>
        /// Marks the item ids in the JSON array "data" as checked by the session user. On success,
        /// it reloads those items to put their names into the log line.
        /// </summary>
        private void CheckItem(HttpRequest request, HttpResponse response)
        {
            string s = request.Params.Get("data");
            ResponseModel item = new ResponseModel();
            try
            {
                List<string> list = RendaDex.Media.Serialization.JsonHelper.DeserializeObject<List<string>>(s);
                ResourceRecipeItemService service = ServiceManager.GetByType(typeof(ResourceRecipeItemService)) as ResourceRecipeItemService;
                UserModel model = HttpContext.Current.Session["USER"] as UserModel;
                bool flag = service.Check(list, model.Id);
                item.First = flag;
                if (flag)
                {
                    StringBuilder builder = new StringBuilder();
                    // Names are joined with a trailing comma each; the following Remove drops the
                    // final comma, so ["a","b"] yields "a,b".
                    foreach (ResourceRecipeItemModel model2 in service.FindByIds(list))
                    {
                        builder.AppendFormat("{0},", model2.Name);
                    }
                    builder.Remove(builder.Length - 1, 1);
                    service.AddActionLog(new ActionLogModel { Actions = Translate("Check") + Translate("Resource Recipe Item") + ": " + builder.ToString(), Ip = ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "resourcerecipelog", Account = model.Account, UserName = model.Name });
                }
            }
            catch (Exception exception)
            {
                item.First = false;
                item.Fourth = exception.Message;
            }
            base.ResponseWrite(item, false);
        }

        /// <summary>
        /// Deserializes a recipe from "data", stamps the session user as creator and adds it. An
        /// empty or null id from Add counts as failure; otherwise the new id goes onto the model
        /// returned in Second.
        /// </summary>
        private void Create(HttpRequest request, HttpResponse response)
        {
            ResponseModel item = new ResponseModel();
            string s = request.Params.Get("data");
            try
            {
                UserModel model = HttpContext.Current.Session["USER"] as UserModel;
                ResourceRecipeModel model2 = RendaDex.Media.Serialization.JsonHelper.DeserializeObject<ResourceRecipeModel>(s);
                ResourceRecipeService service = ServiceManager.GetByType(typeof(ResourceRecipeService)) as ResourceRecipeService;
                // The creator is always taken from the session, whatever CreateUserId the client
                // sent.
                model2.CreateUserId = model.Id;
                string str2 = service.Add(model2);
                if (string.IsNullOrEmpty(str2))
                {
                    item.First = false;
                }
                else
                {
                    item.First = true;
                    model2.Id = str2;
                    item.Second = model2;
                    service.AddActionLog(new ActionLogModel { Actions = Translate("New resource recipe") + ": " + model2.Name, Ip = ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "resourcerecipelog", Account = model.Account, UserName = model.Name });
                }
            }
            catch (Exception exception)
            {
                item.First = false;
                item.Fourth = exception.Message;
            }
            base.ResponseWrite(item, false);
        }

        /// <summary>
        /// Deletes the recipes whose ids are in the JSON array "data" and logs their names as one
        /// comma-joined line.
        /// </summary>
        private void Delete(HttpRequest request, HttpResponse response)
        {
            ResponseModel item = new ResponseModel();
            string s = request.Params.Get("data");
            try
            {
                List<string> list = RendaDex.Media.Serialization.JsonHelper.DeserializeObject<List<string>>(s);
                ResourceRecipeService service = ServiceManager.GetByType(typeof(ResourceRecipeService)) as ResourceRecipeService;
                StringBuilder builder = new StringBuilder();
                ResourceRecipeItemService service2 = ServiceManager.GetByType(typeof(ResourceRecipeItemService)) as ResourceRecipeItemService;
                List<string> list2 = new List<string>();
                foreach (string str2 in list)
                {
                    foreach (ResourceRecipeItemModel model in service2.FindByRecipeId(str2))
                    {
                        list2.Add(model.Id);
                    }
                }
                // Names are gathered before Delete runs, while each recipe can still be found by
                // id. An id with no recipe makes FindById return null, so reading Name throws and
                // nothing is deleted.
                foreach (string str2 in list)
                {
                    builder.AppendFormat("{0},", service.FindById(str2).Name);
                }
                // An empty id list leaves the builder empty, so Remove throws, and the request
                // fails before Delete is ever called.
                builder.Remove(builder.Length - 1, 1);
                bool flag = service.Delete(list);
                item.First = flag;
                if (flag)
                {
                    UserModel model2 = HttpContext.Current.Session["USER"] as UserModel;
                    service.AddActionLog(new ActionLogModel { Actions = Translate("Delete resource recipe") + ": " + builder.ToString(), Ip = ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "resourcerecipelog", Account = model2.Account, UserName = model2.Name });
                }
            }
            catch (Exception exception)
            {
                item.First = false;
                item.Fourth = exception.Message;
            }
            base.ResponseWrite(item, false);
        }

        /// <summary>
        /// Deletes the recipe items whose ids are in "data". It reads their names first so the log
        /// can list them after the rows are gone.
        /// </summary>
        private void DeleteItem(HttpRequest request, HttpResponse response)
        {
            string s = request.Params.Get("data");
            ResponseModel item = new ResponseModel();
            try
            {
                List<string> list = RendaDex.Media.Serialization.JsonHelper.DeserializeObject<List<string>>(s);
                ResourceRecipeItemService service = ServiceManager.GetByType(typeof(ResourceRecipeItemService)) as ResourceRecipeItemService;
                UserModel model = HttpContext.Current.Session["USER"] as UserModel;
                StringBuilder builder = new StringBuilder();
                foreach (ResourceRecipeItemModel model2 in service.FindByIds(list))
                {
                    builder.AppendFormat("{0},", model2.Name);
                }
                // Also runs before deletion, so an empty id list ends in the catch block with
                // nothing removed.
                builder.Remove(builder.Length - 1, 1);
                bool flag = service.Delete(list);
                item.First = flag;
                if (flag)
                {
                    service.AddActionLog(new ActionLogModel { Actions = Translate("Delete") + Translate("Resource Recipe Item") + ": " + builder.ToString(), Ip = ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "resourcerecipelog", Account = model.Account, UserName = model.Name });
                }
            }
            catch (Exception exception)
            {
                item.First = false;
                item.Fourth = exception.Message;
            }
            base.ResponseWrite(item, false);
        }

        /// <summary>
        /// Returns every recipe in Second without any filtering by user.
        /// </summary>
        private void FindAll(HttpRequest request, HttpResponse response)
        {
            ResponseModel item = new ResponseModel();
            try
            {
                ResourceRecipeService service = ServiceManager.GetByType(typeof(ResourceRecipeService)) as ResourceRecipeService;
                item.Second = service.FindAll();
                item.First = true;
            }
            catch (Exception exception)
            {
                item.First = false;
                item.Fourth = exception.Message;
            }
            base.ResponseWrite(item, false);
        }

        /// <summary>
        /// Turns an "hh:mm:ss" string into seconds. It parses the string as a time on today's date
        /// and subtracts today's midnight, so "00:03:25" gives 205. Unparseable or empty input
        /// gives 0.
        /// </summary>
        private double GetFileDuration(string duration)
        {
            DateTime time = DateTime.Now.Date;
            if (DateTime.TryParse(duration, out time))
            {
                // Building a TimeSpan from the DateTime ticks lets the midnight ticks be
                // subtracted, leaving only the time of day.
                TimeSpan span = TimeSpan.FromTicks(time.Ticks);
                return span.Subtract(TimeSpan.FromTicks(DateTime.Now.Date.Ticks)).TotalSeconds;
            }
            return 0.0;
        }

        /// <summary>
        /// Maps a virtual path to a physical file and reads its creation time and size. A missing
        /// file yields an empty date and size 0, so callers never see an exception for absent
        /// files.
        /// </summary>
        private FileResult GetFileInfo(HttpRequest request, string path)
        {
            string str = request.MapPath(path);
            FileResult result = new FileResult();
            if (File.Exists(str))
            {
                FileInfo info = new FileInfo(str);
                result.FileDate = info.CreationTime.ToString();
                // Integer division by 1000 truncates, so 2,500 bytes is stored as 2 and any file
                // under 1000 bytes as 0.
                result.FileSize = info.Length / 0x3e8L;
                return result;
            }
            result.FileDate = "";
            result.FileSize = 0L;
            return result;
        }

        /// <summary>
        /// Runs ffmpeg with "-i" on the mapped file and parses its diagnostic output on standard
        /// error to get a length in seconds. A missing file or empty output leaves the string
        /// empty, which GetFileDuration turns into 0.
        /// </summary>
        private double GetVideoOrMusicLength(HttpRequest request, string fileName)
        {
            string durationString = "";
            using (Process process = new Process())
            {
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.ErrorDialog = false;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.CreateNoWindow = false;
                // The executable is expected under "Application" in the application base
                // directory.
                process.StartInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + @"Application\ffmpeg.exe";
                fileName = request.MapPath(fileName);
                if (File.Exists(fileName))
                {
                    // The path is wrapped in quotes so paths containing spaces reach ffmpeg as one
                    // argument.
                    process.StartInfo.Arguments = " -i \"" + fileName + "\"";
                    process.Start();
                    // Waits at most 1000 ms; ReadToEnd on the redirected stream then blocks until
                    // ffmpeg closes it.
                    process.WaitForExit(0x3e8);
                    string str2 = process.StandardError.ReadToEnd();
                    if (!string.IsNullOrEmpty(str2))
                    {
                        // The last "Video: " line is used to detect a video stream and its frame
                        // size.
                        int index = str2.LastIndexOf("Video: ");
                        string str3 = "";
                        if (index != -1)
                        {
                            // Takes a fixed 35-character window after "Video: " and the third
                            // comma-separated field. For "h264 (High), yuv420p, 1280x720 [SA" this
                            // gives "1280x720[SA" once spaces are removed.
                            string str4 = str2.Substring(index + "Video: ".Length, 0x23);
                            string[] strArray = str4.Split(new char[] { ',' });
                            string str5 = (strArray.Length > 2) ? strArray[2].Replace(" ", "") : "";
                            // Keeps only the leading run of digits and 'x' characters, so
                            // "1280x720[SA" becomes "1280x720".
                            for (int i = 0; i < str5.Length; i++)
                            {
                                if (new Regex("[0-9x]").IsMatch(str5[i].ToString()))
                                {
                                    str3 = str3 + str5[i].ToString();
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                        // Reads exactly eight characters after the last "Duration: ". For
                        // "Duration: 00:03:25.40" that is "00:03:25", which drops the fractional
                        // seconds.
                        durationString = str2.Substring(str2.LastIndexOf("Duration: ") + "Duration: ".Length, "00:00:00".Length);
                        // When a video stream is present but no size could be read from it, the
                        // length is forced to zero. Audio-only files, which have no "Video: "
                        // line, keep their parsed duration.
                        if (index != -1 && string.IsNullOrEmpty(str3))
                        {
                            durationString = "00:00:00";
                        }
                    }
                    process.Close();
                }
            }
            return this.GetFileDuration(durationString);
        }

        /// <summary>
        /// Deserializes the recipe from "data" and saves it through Modify. The deserialized model
        /// is echoed back in Second whether or not the save succeeds.
        /// </summary>
        private void Modify(HttpRequest request, HttpResponse response)
        {
            ResponseModel item = new ResponseModel();
            string s = request.Params.Get("data");
            try
            {
                ResourceRecipeModel model = RendaDex.Media.Serialization.JsonHelper.DeserializeObject<ResourceRecipeModel>(s);
                ResourceRecipeService service = ServiceManager.GetByType(typeof(ResourceRecipeService)) as ResourceRecipeService;
                bool flag = service.Modify(model);
                item.First = flag;
                item.Second = model;
                UserModel model2 = HttpContext.Current.Session["USER"] as UserModel;
                if (flag)
                {
                    service.AddActionLog(new ActionLogModel { Actions = Translate("Modify resource recipe") + ": " + model.Name, Ip = ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "resourcerecipelog", Account = model2.Account, UserName = model2.Name });
                }
            }
            catch (Exception exception)
            {
                item.First = false;
                item.Fourth = exception.Message;
            }
            base.ResponseWrite(item, false);
        }

        /// <summary>
        /// Loads the items of the recipe given by recipeId, but puts them into Second only when
        /// createUserPermission is exactly "all". Any other value still reports First true, with no
        /// item list.
        /// </summary>
        private void FindItemsByRid(HttpRequest request, HttpResponse response)
        {
            string str = request.Params.Get("recipeId");
            string str2 = request.Params.Get("createUserPermission");
            ResponseModel item = new ResponseModel();
            try
            {
                ResourceRecipeItemService service = ServiceManager.GetByType(typeof(ResourceRecipeItemService)) as ResourceRecipeItemService;
                List<ResourceRecipeItemModel> list = service.FindByRecipeId(str);
                UserModel model = HttpContext.Current.Session["USER"] as UserModel;
                if (str2 == "all")
                {
                    item.Second = list;
                }
                item.First = true;
            }
            catch (Exception exception)
            {
                item.First = false;
                item.Fourth = exception.Message;
            }
            base.ResponseWrite(item, false);
        }

        /// <summary>
        /// Lists the items for the given user and pid, filling each with its file creation date,
        /// size, media length and the user's display name. Third carries the session user's name
        /// rather than the looked-up user's.
        /// </summary>
        private void FindMyItemsByPid(HttpRequest request, HttpResponse response)
        {
            string str = request.Params.Get("userid");
            string str2 = request.Params.Get("pid");
            ResponseModel item = new ResponseModel();
            UserModel model = HttpContext.Current.Session["USER"] as UserModel;
            // Defaults to the session user. This runs outside the try block, so a missing session
            // user throws instead of being returned as an error response.
            if (string.IsNullOrEmpty(str))
            {
                str = model.Id;
            }
            try
            {
                ResourceRecipeService service = ServiceManager.GetByType(typeof(ResourceRecipeService)) as ResourceRecipeService;
                UserService service2 = ServiceManager.GetByType(typeof(UserService)) as UserService;
                UserModel model2 = service2.FindById(str);
                List<ResourceRecipeItemModel> list = service.FindItemsByUidAndPartId(str, str2);
                foreach (ResourceRecipeItemModel model3 in list)
                {
                    FileResult fileResult = this.GetFileInfo(request, model3.Path);
                    model3.ResourceDate = fileResult.FileDate;
                    model3.Size = fileResult.FileSize;
                    // Starts one ffmpeg process per item, each waiting up to a second, so a
                    // response time grows with the number of items. Fractional seconds are
                    // truncated by the int cast.
                    model3.Length = (int)this.GetVideoOrMusicLength(request, model3.Path);
                    model3.UserName = (model2 == null) ? "" : model2.Name;
                }
                item.First = true;
                item.Second = list;
                // Only the error path sets Third to an empty string, so clients can rely on Third
                // being present in both cases.
                item.Third = model.Name;
            }
            catch (Exception exception)
            {
                item.First = false;
                item.Third = string.Empty;
                item.Fourth = exception.Message;
            }
            base.ResponseWrite(item, false);
        }

        /// <summary>
        /// Returns the recipe that FindByUserAndTimePart finds for the user and pid, defaulting the
        /// user to the session user. A null result still reports First true.
        /// </summary>
        private void FindMyRecipeByPid(HttpRequest request, HttpResponse response)
        {
            string str = request.Params.Get("pid");
            string str2 = request.Params.Get("userid");
            string str3 = request.Params.Get("createUserPermission");
            ResponseModel item = new ResponseModel();
            try
            {
                UserModel model = HttpContext.Current.Session["USER"] as UserModel;
                if (string.IsNullOrEmpty(str2))
                {
                    str2 = model.Id;
                }
                ResourceRecipeService service = ServiceManager.GetByType(typeof(ResourceRecipeService)) as ResourceRecipeService;
                // Arguments are passed as user id first, then pid.
                ResourceRecipeModel model2 = service.FindByUserAndTimePart(str2, str);
                item.Second = model2;
                item.First = true;
            }
            catch (Exception exception)
            {
                item.First = false;
                item.Fourth = exception.Message;
            }
            base.ResponseWrite(item, false);
        }

        /// <summary>
        /// Saves a JSON array of items, where an item without an Id counts as new and one with an
        /// Id as an update. New and updated names are logged as separate lines, and the saved ids
        /// are checked when autoCheck is "true".
        /// </summary>
        private void SaveItem(HttpRequest request, HttpResponse response)
        {
            string s = request.Params.Get("data");
            ResponseModel item = new ResponseModel();
            bool flag = false;
            try
            {
                List<ResourceRecipeItemModel> list = RendaDex.Media.Serialization.JsonHelper.DeserializeObject<List<ResourceRecipeItemModel>>(s);
                UserModel model = HttpContext.Current.Session["USER"] as UserModel;
                DateTime now = DateTime.Now;
                DateTime time2 = new DateTime(1990, 1, 1);
                StringBuilder builder = new StringBuilder();
                StringBuilder builder2 = new StringBuilder();
                foreach (ResourceRecipeItemModel model2 in list)
                {
                    // New items start unchecked with the placeholder CheckTime. CheckUserId is set
                    // to the session user, while Copy clears it instead.
                    if (string.IsNullOrEmpty(model2.Id))
                    {
                        model2.CheckTime = time2;
                        model2.CheckUserId = model.Id;
                        model2.State = "unchecked";
                        builder.AppendFormat("{0},", model2.Name);
                    }
                    else
                    {
                        builder2.AppendFormat("{0},", model2.Name);
                    }
                }
                ResourceRecipeItemService service = ServiceManager.GetByType(typeof(ResourceRecipeItemService)) as ResourceRecipeItemService;
                flag = service.Save(list);
                if (flag)
                {
                    // Ids are read from the same list after Save, so the check uses whatever Id
                    // each model holds at that point.
                    List<string> ids = new List<string>();
                    foreach (ResourceRecipeItemModel model3 in list)
                    {
                        ids.Add(model3.Id);
                    }
                    // Only the value "true", in any letter case, triggers the check, and the
                    // return value of Check does not change the response.
                    if (request.Params.Get("autoCheck").ToLower() == "true")
                    {
                        service.Check(ids, model.Id);
                    }
                    // Each log is written only if its builder has content, which also keeps Remove
                    // from running on an empty builder.
                    if (builder.Length > 0)
                    {
                        builder.Remove(builder.Length - 1, 1);
                        service.AddActionLog(new ActionLogModel { Actions = Translate("New") + Translate("Resource Recipe Item") + ": " + builder.ToString(), Ip = ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "resourcerecipelog", Account = model.Account, UserName = model.Name });
                    }
                    if (builder2.Length > 0)
                    {
                        builder2.Remove(builder2.Length - 1, 1);
                        service.AddActionLog(new ActionLogModel { Actions = Translate("Modify") + Translate("Resource Recipe Item") + ": " + builder2.ToString(), Ip = ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "resourcerecipelog", Account = model.Account, UserName = model.Name });
                    }
                }
                item.First = flag;
            }
            catch (Exception exception)
            {
                item.First = false;
                item.Fourth = exception.Message;
            }
            base.ResponseWrite(item, false);
        }

        /// <summary>
        /// Clears the checked state of the item ids in "data" for the session user. On success, it
        /// logs their names in the same way as CheckItem.
        /// </summary>
        private void UncheckItem(HttpRequest request, HttpResponse response)
        {
            string s = request.Params.Get("data");
            ResponseModel item = new ResponseModel();
            try
            {
                List<string> list = RendaDex.Media.Serialization.JsonHelper.DeserializeObject<List<string>>(s);
                ResourceRecipeItemService service = ServiceManager.GetByType(typeof(ResourceRecipeItemService)) as ResourceRecipeItemService;
                UserModel model = HttpContext.Current.Session["USER"] as UserModel;
                bool flag = service.UnCheck(list, model.Id);
                item.First = flag;
                if (flag)
                {
                    StringBuilder builder = new StringBuilder();
                    foreach (ResourceRecipeItemModel model2 in service.FindByIds(list))
                    {
                        builder.AppendFormat("{0},", model2.Name);
                    }
                    builder.Remove(builder.Length - 1, 1);
                    service.AddActionLog(new ActionLogModel { Actions = Translate("Uncheck") + Translate("Resource Recipe Item") + ": " + builder.ToString(), Ip = ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "resourcerecipelog", Account = model.Account, UserName = model.Name });
                }
            }
            catch (Exception exception)
            {
                item.First = false;
                item.Fourth = exception.Message;
            }
            base.ResponseWrite(item, false);
        }

        /// <summary>
        /// Value holder that GetFileInfo returns. It carries the creation time as a display string
        /// and the size after integer division by 1000.
        /// </summary>
        private struct FileResult
        {
            public string FileDate { get; set; }

            public long FileSize { get; set; }

            public string VideoLength { get; set; }
        }
    }
}
