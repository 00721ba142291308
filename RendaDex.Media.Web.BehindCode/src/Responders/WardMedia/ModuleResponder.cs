/*
 * Serves the module and module-group admin requests. Process reads the action parameter and passes
 * the current request to one private handler, which reads its inputs, calls a new ModuleService
 * and fills a ResponseModel. Across the handlers, First holds the success flag, Second the
 * payload, Third the total row count of paged lists and Fourth the exception message. Each handler
 * passes that model to ResponseWrite whether or not an exception was caught. Write operations take
 * the account of the UserModel stored in session under USER, and list inputs arrive as JSON arrays
 * of string ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using RendaDex.Media.Constant;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Model.DB.WM;

namespace RendaDex.Media.Web.BehindCode.Responders.WardMedia
{
    public class ModuleResponder : BaseResponder, IResponder
    {

        /// <summary>
        /// Overrides the base responder's login check with a constant true, whatever the request
        /// holds.
        /// </summary>
        public override bool CheckLoginOrNot()
        {
            return true;
        }
        /// <summary>
        /// Constant identifier string of this responder, identical to its class name.
        /// </summary>
        public string ID
        {
            get { return "ModuleResponder"; }
        }

        /// <summary>
        /// Reads the request and response from HttpContext.Current, so it must run on a request
        /// thread that has a current context.
        /// </summary>
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            string method = request.Params.Get("action");
            // Action names are matched exactly and case-sensitively, e.g. getallmoduleinfo is
            // lowercase while modifyModuleInfo is camel case; a missing or unmatched action falls
            // through every case and Process writes nothing.
            switch (method)
            {
                case "getallmoduleinfo":
                    GetAllModuleInfo(request, response); 
                    break;
                case "modifyModuleInfo":
                    ModifyModuleInfo(request, response); 
                    break;
                case "upModuleImage":
                    UpModuleImage(request, response); 
                    break;
                case "getAllModuleGroup":
                    GetAllModuleGroup(request, response);
                    break;
                case "getMaxOrderNoFromModuleGroup":
                    GetMaxOrderNoFromModuleGroup(request, response);
                    break;
                case "saveGroupModuleRel":
                    SaveGroupModuleRel(request, response);
                    break;
                case "addModuleGroup":
                    AddModuleGroup(request, response);
                    break;
                case "modifyModuleGroup":
                    ModifyModuleGroup(request, response);
                    break;
                case "deleteModuleGroup":
                    DeleteModuleGroup(request, response);
                    break;
                case "saveModuleGroupTelevisionRel":
                    SaveModuleGroupTelevisionRel(request, response);
                    break;
                case "deleteTelevisionModuleGroupRel":
                    DeleteTelevisionModuleGroupRel(request, response);
                    break;
                case "getModuleCanSelectedChannel"://获取组可以选择到的模块
                    GetModuleCanSelectedChannel(request, response);
                    break;
                case "getModuleAlreadySelectedChannel"://获取组已选模块
                    GetModuleAlreadySelectedChannel(request, response);
                    break;
                case "selectWardByModule":
                    SelectWardByModule(request, response);
                    break;
            }

        }
        /// <summary>
        /// 获取所有模块信息
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetAllModuleInfo(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            try { 
                string moduleName = request.Params["moduleName"];
                // start and limit are required: a missing value makes int.Parse throw
                // ArgumentNullException and a non-numeric one FormatException, and the catch
                // reports either as First false with the message.
                int start = int.Parse(request.Params["start"]);
                int limit = int.Parse(request.Params["limit"]);
                // A null, empty or whitespace-only name, e.g. "   ", becomes "" before reaching
                // the service; any other value is passed unchanged, surrounding spaces included.
                moduleName = !string.IsNullOrEmpty(moduleName) && !string.IsNullOrWhiteSpace(moduleName) ? moduleName : "";
                ModuleService service = new ModuleService();
                int totalnumber;
                // The service returns the rows selected by start and limit and, through the out
                // parameter, the total count that goes to Third so the client can page.
                List<WmTvModuleModel> modelList = service.GetAllModuleInfo(start, limit, out totalnumber, moduleName);
                model.First = true;
                model.Second = modelList;
                model.Third = totalnumber;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                model.First = false;
                model.Fourth = ex.Message;
            }
            ResponseWrite(model);
        }
         /// <summary>
        /// 修改模块信息
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void ModifyModuleInfo(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            try
            {
                // data must hold the module as JSON; the deserialized object goes to the service
                // together with the session account.
                WmTvModuleModel modilenfo = JsonHelper.DeserializeObject<WmTvModuleModel>(request.Params["data"]);//前台传来的json对象
                // If the session holds no UserModel, user is null and reading Account below
                // throws, which the catch reports as First false with the exception message.
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                ModuleService service = new ModuleService();
                // First carries the service's own boolean, so a false result without an exception
                // leaves Fourth unset.
                bool flag=service.ModifyModuleInfo(modilenfo, user.Account);
                model.First = flag;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                model.First = false;
                model.Fourth = ex.Message;
            }
            ResponseWrite(model);
        }

        /// <summary>
        /// 上传模块图片
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void UpModuleImage(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            try
            {
                // The target folder is created on the first upload so that SaveAs below does not
                // fail on a missing directory; both calls map the same site-root path to a
                // physical folder.
                if (!System.IO.Directory.Exists(request.MapPath("/wardmedia/images")))//判断上传的文件夹是否存在
                {
                    System.IO.Directory.CreateDirectory(request.MapPath("/wardmedia/images"));
                }
              
                // The file must be posted under the form field Image; without it file is null and
                // the next line throws into the catch.
                HttpPostedFile file = request.Files["Image"];
                // GetFileName drops any client-side directory part, e.g. a client path
                // C:\pics\ward.png gives ward.png, so only the name and its extension are used
                // below.
                string name = System.IO.Path.GetFileName(file.FileName);//上传文件的名字
                // Only the extension of the file name is checked, through the MIME map; a name
                // with no known image extension, or with a vector (svg) image extension, is rejected.
                string mime = MimeMapping.GetMimeMapping(name);
                if (!mime.StartsWith("image/", StringComparison.OrdinalIgnoreCase) || mime.IndexOf("svg", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    throw new Exception("上传的文件不是图片");
                }
                // The saved file gets a generated name plus the uploaded extension, so the
                // client's file name never reaches the disk; e.g. an upload named ward.png is
                // stored as the generated string followed by .png.
                string random = StringHelper.GetRadomFileName();//生成新的文件名字
                string version = random + System.IO.Path.GetExtension(name);//版本号
                string path = "/wardmedia/images/" + version;//保存在数据库的图片名字
                // Forward slashes keep the stored value a site-relative URL path; the same string
                // is mapped to a physical path for saving and is returned to the client.
                path = path.Replace("\\", "/");
                string RealPath = request.MapPath(path);//存在本地的路径
                file.SaveAs(RealPath);//保存文件
                model.First = true;
                // Second returns the virtual path, e.g. /wardmedia/images/ followed by the
                // generated name and .png, and Success is set alongside First in both outcomes.
                model.Second = path;
                model.Success = true;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                model.First = false;
                model.Fourth = ex.Message;
                model.Success = false;
            }
            ResponseWrite(model);
        }

        /// <summary>
        /// 获取所有模块组
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetAllModuleGroup(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            try
            {
                string groupName = request.Params["groupName"];
                // As in GetAllModuleInfo, a missing or non-numeric start or limit throws and is
                // reported through the catch.
                int start = int.Parse(request.Params["start"]);
                int limit = int.Parse(request.Params["limit"]);
                int totalnumber;

                // The session user, possibly null, is passed to the service with the query; no
                // Account is read here, so a missing user does not throw in this method.
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                groupName = !string.IsNullOrEmpty(groupName) && !string.IsNullOrWhiteSpace(groupName) ? groupName : "";
                ModuleService service = new ModuleService();
                model.First = true;
                model.Second = service.GetAllModuleGroup(start, limit, out totalnumber, groupName, user);
                model.Third = totalnumber;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                model.First = false;
                model.Fourth = ex.Message;
            }
            ResponseWrite(model);
        }


        /// <summary>
        /// 获取最大排序号
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetMaxOrderNoFromModuleGroup(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            try
            {
                int totalnumber;
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                ModuleService service = new ModuleService();
                // All groups are fetched from offset 0 with a limit of 50000 so the maximum can be
                // taken in memory; the maximum therefore covers only the rows this one call
                // returns.
                List<WmTvModuleGroupModel> items = service.GetAllModuleGroup(0, 50000, out totalnumber, "", user);//因为只获取一条，所以使用全部获取
                // Only the first item's OrderNo is replaced with max + 1; e.g. order numbers 1, 4
                // and 2 give 5. With no groups, a single row with OrderNo 1 is returned.
                if (items.Any())
                    items[0].OrderNo = (Convert.ToInt32(items.Max(a => Convert.ToInt32(a.OrderNo)))) + 1;//获取最大排序号并+1
                model.First = true;
                // Both shapes put the number in the first element's OrderNo, so a client reads
                // Second[0].OrderNo either way; the cast to object lets the conditional mix a
                // typed list with an anonymous array.
                model.Second = items.Any() ? (object)items : new[] { new { OrderNo = 1 } };
                // Third is still the group count reported by the service, not the new order
                // number.
                model.Third = totalnumber;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                model.First = false;
                model.Fourth = ex.Message;
            }
            ResponseWrite(model);
        }

        /// <summary>
        /// 保存模块组与模块的关系
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void SaveGroupModuleRel(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            try
            {
                string groupId = request.Params["groupId"];
                // ModuleIds must be a JSON array of strings, e.g. ["m1","m2"]; groupId is taken as
                // raw text and is null if absent.
                List<string> moudleIds = JsonHelper.DeserializeObject<List<string>>(request.Params["ModuleIds"]);
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                ModuleService service = new ModuleService();
                // Arguments are evaluated before the call, so a session without a user throws on
                // Account before the service is reached.
                bool flag = service.SaveGroupModuleRel(groupId, moudleIds, user.Account);
                model.First = flag;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                model.First = false;
                model.Fourth = ex.Message;
            }
            ResponseWrite(model);
        }

        /// <summary>
        /// 添加一个模块组
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void AddModuleGroup(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            try
            {
                // data holds the group as JSON. Any IsDefault the client sent is then overwritten:
                // it becomes "1" only when Belong is exactly "0" and WardCode equals all ignoring
                // case, e.g. Belong "0" with WardCode ALL gives "1", while Belong "0" with
                // WardCode W01, or Belong "1" with all, gives "0". A null Belong or WardCode
                // compares unequal rather than throwing.
                WmTvModuleGroupModel modelGroupInfo = JsonHelper.DeserializeObject<WmTvModuleGroupModel>(request.Params["data"]);//模块组信息
                //组类别为 默认组
                if ("0".Equals(modelGroupInfo.Belong) && string.Equals(modelGroupInfo.WardCode, "all", StringComparison.OrdinalIgnoreCase))
                { modelGroupInfo.IsDefault = "1"; }
                else
                { modelGroupInfo.IsDefault = "0"; }
                // The session account is read in the service call below, so a missing session user
                // throws there and is reported as First false.
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                ModuleService service = new ModuleService();
                bool flag = service.AddModuleGroup(modelGroupInfo, user.Account);
                model.First = flag;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                model.First = false;
                model.Fourth = ex.Message;
            }
            ResponseWrite(model);
        }

        /// <summary>
        /// 修改一个模块组
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void ModifyModuleGroup(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            try
            {
                // Unlike AddModuleGroup, IsDefault is not recomputed here, so the value in data
                // reaches the service as sent.
                WmTvModuleGroupModel modelGroupInfo = JsonHelper.DeserializeObject<WmTvModuleGroupModel>(request.Params["data"]);//模块组信息
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                ModuleService service = new ModuleService();
                // First is the service's boolean result; a session without a user throws on
                // Account first.
                bool flag =service.ModifyModuleGroup(modelGroupInfo, user.Account);
                model.First = flag;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                model.First = false;
                model.Fourth = ex.Message;
            }
            ResponseWrite(model);
        }

        
        /// <summary>
        /// 删除模块组
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void DeleteModuleGroup(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            try
            {
                // ids must be a JSON array of group id strings; no session user is read for this
                // deletion, and the whole list goes to the service in one call.
                List<string> ids = JsonHelper.DeserializeObject<List<string>>(request.Params["ids"]);//模块组id
                ModuleService service = new ModuleService();
                bool flag = service.DeleteModuleGroup(ids);
                model.First = flag;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                model.First = false;
                model.Fourth = ex.Message;
            }
            ResponseWrite(model);
        }

        /// <summary>
        /// 保存电视机和模块组关系
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void SaveModuleGroupTelevisionRel(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            try
            {
                string groupId = request.Params["groupId"];
                // televisionIds is a JSON array of strings to link to the group named by groupId,
                // with the session account passed as the writer.
                List<string> TelevisionIds = JsonHelper.DeserializeObject<List<string>>(request.Params["televisionIds"]);
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                ModuleService service = new ModuleService();
                bool flag = service.SaveModuleGroupTelevisionRel(groupId, TelevisionIds, user.Account);
                model.First = flag;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                model.First = false;
                model.Fourth = ex.Message;
            }
            ResponseWrite(model);
        }

        /// <summary>
        /// 删除电视机和模块组关系
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void DeleteTelevisionModuleGroupRel(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            try
            {
                List<string> ids = JsonHelper.DeserializeObject<List<string>>(request.Params["ids"]);//关系id
                ModuleService service = new ModuleService();
                // The whole relation id list goes to the service in one call and its boolean
                // becomes First; no session user is read.
                bool flag = service.DeleteTelevisionModuleGroupRel(ids);
                model.First = flag;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                model.First = false;
                model.Fourth = ex.Message;
            }
            ResponseWrite(model);
        }

        /// <summary>
        /// 获取组可选择到的模块
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetModuleCanSelectedChannel(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            try
            {
                // groupId is null when absent and is passed to the service as is; the returned
                // modules become Second, with no paging and no Third.
                string groupId = request.Params["groupId"];
                ModuleService service = new ModuleService();
                model.First = true;
                model.Second = service.GetModuleCanSelectedChannel(groupId);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                model.First = false;
                model.Fourth = ex.Message;
            }
            ResponseWrite(model);
        }

        /// <summary>
        /// 获取组已选模块
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetModuleAlreadySelectedChannel(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            try
            {
                // Same flow as GetModuleCanSelectedChannel, but Second holds the modules already
                // linked to groupId.
                string groupId = request.Params["groupId"];
                ModuleService service = new ModuleService();
                model.First = true;
                model.Second = service.GetModuleAlreadySelectedChannel(groupId);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                model.First = false;
                model.Fourth = ex.Message;
            }
            ResponseWrite(model);
        }

        /// <summary>
        /// 获取组可以选择到的电视机
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetModuleCanSelectedTelevision(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            try
            {
                // No request parameter is read; the service takes no group id, and its result
                // becomes Second.
                ModuleService service = new ModuleService();
                model.First = true;
                model.Second = service.GetModuleCanSelectedTelevision();
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                model.First = false;
                model.Fourth = ex.Message;
            }
            ResponseWrite(model);
        }

        /// <summary>
        /// 获取组已选择的电视机
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetModuleAlreadySelectedTelevision(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            try
            {
                // groupId is passed as is, and the televisions the service returns for that group
                // become Second.
                string groupId = request.Params["groupId"];
                ModuleService service = new ModuleService();
                model.First = true;
                model.Second = service.GetModuleAlreadySelectedTelevision(groupId);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                model.First = false;
                model.Fourth = ex.Message;
            }
            ResponseWrite(model);
        }

        /// <summary>
        /// 模块中选择病区
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void SelectWardByModule(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            try
            {
                ModuleService service = new ModuleService();
                // First is set before the service call, but any exception, including one from the
                // service, resets it to false in the catch, so a failed call never reports
                // success.
                model.First = true;
                // The session user, possibly null, goes straight to the service without Account
                // being read here.
                UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;
                model.Second = service.SelectWardByModule(userModel);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                model.First = false;
                model.Fourth = ex.Message;
            }
            ResponseWrite(model);
        }
    }
}
