/*
 * Serves ward-media administration requests over ASP.NET. Process reads the "action" request
 * parameter and sends the request to one handler. Each handler parses request parameters or a JSON
 * "data" or "ids" value, calls a new HospitalInfoService, and writes a ResponseModel through
 * ResponseWrite. In every handler First is the success flag and Fourth holds the exception message
 * on failure, while Second and Third carry data and a total count where the handler has them.
 * Handlers that record an author read the UserModel stored under the "USER" session key and pass
 * its Account. The image upload handlers save files under /wardmedia/picture with random names and
 * add a resource row for each file, the batch handler also adds an info item per image, and
 * category data is returned as a tree built from a flat list under a "/" root.
 */
namespace RendaDex.Media.Web.BehindCode.Responders.WardMedia
{
    using Model.DB;
    using Model.Web;
    using Model.DB.WM;
    using Serialization;
    using Service;

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Data;
    using System.Web;
    using System.Linq;
    using Utility;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Data.SqlClient;

    public class HospitalInfoResponder : BaseResponder, IResponder
    {
        /// <summary>
        /// Returns true for every request, whatever the session holds.
        /// </summary>
        public override bool CheckLoginOrNot()
        {
            return true;
        }
        public string ID => "HospitalInfoResponder";
        public void Process()
        {
            var request = HttpContext.Current.Request;
            var response = HttpContext.Current.Response;
            // The action value is compared exactly and case-sensitively, so "uploadImageInfo" and
            // "uploadimageinfolist" are separate actions. A missing action (null) or one that
            // matches no case runs no handler, and nothing is written here.
            switch (request.Params.Get("action")) {
                case "getAllHospitalInfo":
                    this.GetAllHospitalInfo(request, response);
                    break;
                case "deleteHospitalInfo":
                    this.DeleteHospitalInfo(request, response);
                    break;
                case "GetHospitalAllCategoryInfo":
                    this.GetHospitalAllCategoryInfo(request, response);
                    break;
                case "getMaxOrderNoFromCategoryInfo":
                    this.getMaxOrderNoFromCategoryInfo(request, response);
                    break;
                case "getMaxOrderNoFromInfoItem":
                    this.getMaxOrderNoFromInfoItem(request, response);
                    break;
                case "uploadImageInfo":
                    this.UploadImageInfo(request, response);
                    break;
                case "uploadimageinfolist":
                    this.UploadImageInfolist(request, response);
                    break;
                case "addHospitalInfo":
                    AddHospitalInfo(request, response);
                    break;
                case "modifyHospitalInfo":
                    ModifyHospitalInfo(request, response);
                    break;
                case "loadHospitalInfoCategory":
                    LoadHospitalInfoCategory(request, response);
                    break;
                case "addCategory":
                    AddCategory(request, response);
                    break;
                case "modifyCategory":
                    ModifyCategory(request, response);
                    break;
                case "savehospitalinfos":
                    SaveHospitalInfos(request, response);
                    break;
                case "deleteCategory":
                    DeleteCategory(request, response);
                    break;
                case "getAllGroupInfo":
                    GetAllGroupInfo(request, response);
                    break;
                case "getMaxOrderNoFromGroupInfo":
                    GetMaxOrderNoFromGroupInfo(request, response);
                    break;
                case "deleteGroupInfo":
                    DeleteGroupInfo(request, response);
                    break;
                case "addGroupInfo":
                    AddGroupInfo(request, response);
                    break;
                case "modifyGroupInfo":
                    ModifyGroupInfo(request, response);
                    break;
                case "uodategroupinfoisdefaul":
                    UodateGroupInfoisdefaul(request, response);
                    break;
                case "getCanSelectedHospitalInfo":
                    GetCanSelectedHospitalInfo(request, response);
                    break;
                case "getAlreadySelectedHospitalInfo":
                    GetAlreadySelectedHospitalInfo(request, response);
                    break;
                case "saveGroupHospitalInfoRel":
                    SaveGroupHospitalInfoRel(request, response);
                    break;
                case "selectWardByHospitalInfo":
                    SelectWardByHospitalInfo(request, response);
                    break;
            }
        }
        private void SelectWardByHospitalInfo(HttpRequest request, HttpResponse response)
        {
            // The session user is passed to the service as it is, without being dereferenced here,
            // and the service result is returned in Second.
            var returnResult = new ResponseModel();
            try
            {
                HospitalInfoService hospitalInfoService = new HospitalInfoService();
                returnResult.First = true;
                UserModel m_User = HttpContext.Current.Session["USER"] as UserModel;
                returnResult.Second = hospitalInfoService.SelectWardByHospitalInfo(m_User);
            }
            catch (Exception exception)
            {
                nlog.Error(exception);
                returnResult.First = false;
                returnResult.Fourth = exception.Message;
            }
            this.ResponseWrite(returnResult, false);
        }

        private void getMaxOrderNoFromInfoItem(HttpRequest request, HttpResponse response)
        {
            var returnResult = new ResponseModel();
            try
            {
                string groupId = request.Params["groupId"];
                UserModel m_User = HttpContext.Current.Session["USER"] as UserModel;
                HospitalInfoService hospitalInfoService = new HospitalInfoService();
                // The next order number for items in groupId is the service's maximum plus one, so
                // a maximum of 4 gives "5". It is returned as the OrderNo of the only element in
                // Second.
                int maxOrderNo = hospitalInfoService.GetMaxOrderNoHospitalInfoItem(groupId);

                List<HospitalInfoModel> lstModel = new List<HospitalInfoModel>();
                lstModel.Add(new HospitalInfoModel() {OrderNo = (maxOrderNo + 1).ToString()});
                returnResult.First = true;
                returnResult.Second = lstModel;
            }
            catch (Exception exception)
            {
                nlog.Error(exception);
                returnResult.First = false;
                returnResult.Fourth = exception.Message;
            }
            this.ResponseWrite(returnResult, false);
        }

        private void GetAllHospitalInfo(HttpRequest request, HttpResponse response)
        {
            var returnResult = new ResponseModel();
            try
            {
                string hospitalInfoName = request.Params["hospitalInfoName"];
                // int.Parse throws on a missing or non-numeric start or limit, and the catch turns
                // that into First = false with the parse message in Fourth.
                int start = int.Parse(request.Params["start"]);
                int limit = int.Parse(request.Params["limit"]);
                string groupId = request.Params["groupid"];
                // A null, empty or whitespace-only name becomes "", so the service always receives
                // a non-null filter.
                hospitalInfoName = string.IsNullOrEmpty(hospitalInfoName) || string.IsNullOrWhiteSpace(hospitalInfoName) ? "" : hospitalInfoName;
                HospitalInfoService hospitalInfoService = new HospitalInfoService();
                // First is set before the service call, but an exception from that call reaches
                // the catch, which sets it back to false.
                returnResult.First = true;
                returnResult.Second = hospitalInfoService.GetAllHospitalInfo(hospitalInfoName, start, limit, out var count, groupId);
                returnResult.Third = count;
            }
            catch (Exception exception)
            {
                nlog.Error(exception);
                returnResult.First = false;
                returnResult.Fourth = exception.Message;
            }
            this.ResponseWrite(returnResult, false);
        }

        private void DeleteHospitalInfo(HttpRequest request, HttpResponse response)
        {
            var returnResult = new ResponseModel();
            try
            {
                // ids arrives as a JSON array of strings, for example ["a","b"]. First reflects
                // the boolean the service returns, not only the absence of an exception.
                var ids = JsonHelper.DeserializeObject<List<string>>(request.Params["ids"]);
                HospitalInfoService hospitalInfoService = new HospitalInfoService();
                var result = hospitalInfoService.DeleteHospitalInfo(ids);
                returnResult.First = result;
            }
            catch (Exception exception)
            {
                nlog.Error(exception);
                returnResult.First = false;
                returnResult.Fourth = exception.Message;
            }
            this.ResponseWrite(returnResult, false);
        }

        private void GetHospitalAllCategoryInfo(HttpRequest request, HttpResponse response)
        {
            var returnResult = new ResponseModel();
            try
            {
                string hospitalInfoName = request.Params["hospitalInfoName"];
                int start = int.Parse(request.Params["start"]);
                int limit = int.Parse(request.Params["limit"]);
                string owardName = request.Params["owardName"];
                UserModel m_User = HttpContext.Current.Session["USER"] as UserModel;
                int count;
                HospitalInfoService hospitalInfoService = new HospitalInfoService();
                returnResult.First = true;
                // ToList produces a concrete list, so the renames below change the same objects
                // that are sent back in Second.
                List<HospitalInfoCategoryModel> result = hospitalInfoService.GetHospitalAllCategoryInfo(start, limit, out count, hospitalInfoName, owardName, m_User).ToList();
                for (int i = 0; i < result.Count; i++)
                {
                    // A category whose Enable is exactly "0" gets "-----" put before its Name, so
                    // a disabled "Lobby" is sent as "-----Lobby". Any other Enable value, null
                    // included, leaves the name unchanged.
                    if (result[i].Enable == "0")
                    {
                        result[i].Name = "-----" + result[i].Name;
                    }
                }
                returnResult.Second = result;
                // Third is the total count from the service's out parameter, which can be larger
                // than the page returned in Second.
                returnResult.Third = count;
            }
            catch (Exception exception)
            {
                nlog.Error(exception);
                returnResult.First = false;
                returnResult.Fourth = exception.Message;
            }
            this.ResponseWrite(returnResult, false);
        }

        public void getMaxOrderNoFromCategoryInfo(HttpRequest request, HttpResponse response)
        {
            var returnResult = new ResponseModel();
            try
            {
                string parentId = request.Params["parentId"];
                string belong = request.Params["belong"];
                string wardCode = request.Params["wardCode"];
                UserModel m_User = HttpContext.Current.Session["USER"] as UserModel;
                HospitalInfoService hospitalInfoService = new HospitalInfoService();

                // The maximum is scoped by belong, wardCode and parentId, and the result plus one
                // is the suggested OrderNo, so 7 becomes "8".
                int maxOrderNo = hospitalInfoService.GetMaxOrderNoHospitalCategoryInfo(belong, wardCode, parentId);

                List<HospitalInfoCategoryModel> lstModel = new List<HospitalInfoCategoryModel>();
                lstModel.Add(new HospitalInfoCategoryModel() { OrderNo = (maxOrderNo+1).ToString() });
                returnResult.First = true;
                returnResult.Second = lstModel;
            }
            catch (Exception exception)
            {
                nlog.Error(exception);
                returnResult.First = false;
                returnResult.Fourth = exception.Message;
            }
            this.ResponseWrite(returnResult, false);
        }

        public void SaveHospitalInfos(HttpRequest request, HttpResponse response)
        {
            var returnResult = new ResponseModel();
            try
            {
                // ids uses the same JSON string array form as deletion, and First is the service's
                // result.
                var ids = JsonHelper.DeserializeObject<List<string>>(request.Params["ids"]);
                HospitalInfoService hospitalInfoService = new HospitalInfoService();
                var result = hospitalInfoService.SaveHospitalInfos(ids);
                returnResult.First = result;
            }
            catch (Exception exception)
            {
                nlog.Error(exception);
                returnResult.First = false;
                returnResult.Fourth = exception.Message;
            }
            this.ResponseWrite(returnResult, false);
        }

        private void UploadImageInfo(HttpRequest request, HttpResponse response)
        {
            var returnResult = new ResponseModel();
            try
            {
                    // The upload must come in the "Image" form field. If that field is absent,
                    // file is null and the FileName access below throws into the catch.
                    HttpPostedFile file = request.Files["Image"];
                    // The extension is checked against the installed image decoders before
                    // anything is written to disk.
                    if (!IsImageExtension(Path.GetExtension(file.FileName)))
                    {
                        throw new InvalidOperationException("Unsupported image file type: " + Path.GetExtension(file.FileName));
                    }
                    // The folder is created on the first upload, so SaveAs has a directory to
                    // write into.
                    if (!Directory.Exists(request.MapPath("/wardmedia/picture")))
                    {
                        Directory.CreateDirectory(request.MapPath("/wardmedia/picture"));
                    }
                    // The stored name does not use the client file name. It takes a generated base
                    // name and keeps only the original extension.
                    string fileName1 = StringHelper.GetRadomFileName();
                    // The file is saved before the resource row is added. If AddResourceInfo
                    // throws, the saved file stays on disk while the response reports failure.
                    file.SaveAs(request.MapPath("/wardmedia/picture/") + fileName1 + Path.GetExtension(file.FileName));
                    string fileName2 = Path.GetFileNameWithoutExtension(file.FileName);

                    HospitalInfoService hospitalInfoService = new HospitalInfoService();
                    ///添加素材到数据库
                    WmResourceModel m_resourceModel = new WmResourceModel();
                    // The resource row keeps the client file name, the web-relative path rather
                    // than the mapped physical one, the size in bytes and the extension.
                    m_resourceModel.Name = file.FileName;
                    m_resourceModel.Path = "/wardmedia/picture/" + fileName1 + Path.GetExtension(file.FileName);
                    m_resourceModel.Size = file.ContentLength;
                    m_resourceModel.Extension = Path.GetExtension(file.FileName);
                    m_resourceModel.Category = 2;
                    // A UserModel must be in the session. Without one, m_User.Account throws, and
                    // by then the file has already been saved.
                    UserModel m_User = HttpContext.Current.Session["USER"] as UserModel;
                    string rid = hospitalInfoService.AddResourceInfo(m_resourceModel, m_User.Account);
                    returnResult.First = true;
                    // Second is the same web path stored in the row, Third is the client base name
                    // without extension, and Fifth is the new resource id. Success follows First.
                    returnResult.Second = "/wardmedia/picture/" + fileName1 + Path.GetExtension(file.FileName);
                    returnResult.Success = true;
                    returnResult.Third = fileName2;
                    returnResult.Fifth = rid;
            }
            catch (Exception exception)
            {
                nlog.Error(exception);
                returnResult.First = false;
                returnResult.Fourth = exception.Message;
                returnResult.Success = false;
            }
            this.ResponseWrite(returnResult, false);
        }

        private void UploadImageInfolist(HttpRequest request, HttpResponse response)
        {
            var returnResult = new ResponseModel();
            try
            {
                HospitalInfoService hospitalInfoService = new HospitalInfoService();
                HospitalInfoModel InfoModel = new HospitalInfoModel();
                // Only CategoryId is taken from the JSON in "data", and it scopes both the order
                // number lookup and every info item added below.
                string CategoryId = JsonHelper.DeserializeObject<HospitalInfoModel>(request.Params["data"]).CategoryId;
                // The maximum is read once before the loop, and the loop then numbers the new
                // items itself instead of querying again.
                int maxOrderNo = hospitalInfoService.GetMaxOrderNoHospitalInfoItem(CategoryId);
                for (int i = 0; i < request.Files.Count; i++)
                {
                    // Files with zero length are skipped without an error.
                    if (request.Files[i].ContentLength > 0)
                    {
                        // A disallowed extension ends the whole batch. Files and rows already
                        // written for earlier indexes are kept, and the catch reports failure.
                        if (!IsImageExtension(Path.GetExtension(request.Files[i].FileName)))
                        {
                            throw new InvalidOperationException("Unsupported image file type: " + Path.GetExtension(request.Files[i].FileName));
                        }

                        if (!Directory.Exists(request.MapPath("/wardmedia/picture")))
                        {
                            Directory.CreateDirectory(request.MapPath("/wardmedia/picture"));
                        }

                        string fileName1 = StringHelper.GetRadomFileName();
                        // Backslashes in the mapped physical path are replaced with forward
                        // slashes before the file is saved.
                        request.Files[i].SaveAs((request.MapPath("/wardmedia/picture/") + fileName1 + Path.GetExtension(request.Files[i].FileName)).Replace("\\","/"));
                        string fileName2 = Path.GetFileNameWithoutExtension(request.Files[i].FileName);
                      
                        ///添加素材到数据库
                        WmResourceModel m_resourceModel = new WmResourceModel();
                        m_resourceModel.Name = request.Files[i].FileName;
                        m_resourceModel.Path = "/wardmedia/picture/" + fileName1 + Path.GetExtension(request.Files[i].FileName);
                        m_resourceModel.Size = request.Files[i].ContentLength;
                        m_resourceModel.Extension = Path.GetExtension(request.Files[i].FileName);
                        m_resourceModel.Category = 2;
                        UserModel m_User = HttpContext.Current.Session["USER"] as UserModel;
                        string rid = hospitalInfoService.AddResourceInfo(m_resourceModel, m_User.Account);

                        ///往信息点的表里添加数据
                        InfoModel.ResourceId = rid;
                        // The info item links to the resource just added through ResourceId and
                        // uses the same web path.
                        InfoModel.Path = m_resourceModel.Path;
                        InfoModel.CategoryId = CategoryId;
                        InfoModel.Name = fileName2; //将文件的后缀去掉
                        // OrderNo is based on the file index i, not on a count of saved files, so
                        // a skipped empty file leaves a gap. With maxOrderNo 5, file 0 empty and
                        // files 1 and 2 non-empty, the new items get "7" and "8".
                        InfoModel.OrderNo = (maxOrderNo + 1 + i).ToString();
                        var result = hospitalInfoService.AddHospitalInfo(InfoModel, m_User.Account);
                        // A new model for each file keeps values from one image out of the next.
                        InfoModel = new HospitalInfoModel();
                        // First is set only inside the loop, so a request with no non-empty files
                        // never sets it to true here, while Success is still set to true below.
                        returnResult.First = true;
                    }
                }
                returnResult.Success = true;
            }
            catch (Exception exception)
            {
                nlog.Error(exception);
                returnResult.First = false;
                returnResult.Fourth = exception.Message;
                returnResult.Success = false;
            }
            this.ResponseWrite(returnResult, false);
        }



        /// <summary>
        /// Accepts an extension when some installed System.Drawing image decoder lists it. The
        /// extension, such as ".png", becomes the pattern "*.png". Each decoder's FilenameExtension
        /// is split on ';', trimmed and compared with that pattern ignoring case, so ".PNG" and
        /// ".png" give the same answer. A null or empty extension, as from a file name with no dot,
        /// is rejected.
        /// </summary>
        private static bool IsImageExtension(string extension)
        {
            if (string.IsNullOrEmpty(extension))
            {
                return false;
            }
            string pattern = "*" + extension;
            // Decoders whose FilenameExtension is null are passed over rather than split.
            return ImageCodecInfo.GetImageDecoders().Any(codec => codec.FilenameExtension != null
                && codec.FilenameExtension.Split(';').Any(e => string.Equals(e.Trim(), pattern, StringComparison.OrdinalIgnoreCase)));
        }

        private void AddHospitalInfo(HttpRequest request, HttpResponse response)
        {
            var returnResult = new ResponseModel();
            try
            {
                // The JSON in "data" is read straight into the model. The session user's Account
                // is passed as the author, and First is the service's result.
                var model = JsonHelper.DeserializeObject<HospitalInfoModel>(request.Params["data"]);
                UserModel m_User = HttpContext.Current.Session["USER"] as UserModel;
                HospitalInfoService hospitalInfoService = new HospitalInfoService();
                var result=hospitalInfoService.AddHospitalInfo(model, m_User.Account);
                returnResult.First = result;
            }
            catch (Exception exception)
            {
                nlog.Error(exception);
                returnResult.First = false;
                returnResult.Fourth = exception.Message;
            }
            this.ResponseWrite(returnResult, false);
        }
        private void ModifyHospitalInfo(HttpRequest request, HttpResponse response)
        {
            var returnResult = new ResponseModel();
            try
            {
                var model = JsonHelper.DeserializeObject<HospitalInfoModel>(request.Params["data"]);
                UserModel m_User = HttpContext.Current.Session["USER"] as UserModel;
                HospitalInfoService hospitalInfoService = new HospitalInfoService();
                // Follows the same steps as adding, but calls ModifyHospitalInfo.
                var result = hospitalInfoService.ModifyHospitalInfo(model, m_User.Account);
                returnResult.First = result;
            }
            catch (Exception exception)
            {
                nlog.Error(exception);
                returnResult.First = false;
                returnResult.Fourth = exception.Message;
            }
            this.ResponseWrite(returnResult, false);
        }
        private void LoadHospitalInfoCategory(HttpRequest request, HttpResponse response)
        {
            var returnResult = new ResponseModel();
            try
            {
                HospitalInfoService hospitalInfoService = new HospitalInfoService();
                // The service returns all categories as one flat list, and the nesting comes only
                // from ParentId.
                var treeList = hospitalInfoService.GetAllCategoryInfo();
                // A root with Id "" sits above all categories and is marked as not a leaf even
                // when it has no children.
                HospitalInfoCategoryModel parent = new HospitalInfoCategoryModel() { Id = "", Name = "/", Text = "/", Leaf = false };
                // When there are no categories, Children is left unset on the root.
                if (treeList.Count > 0)
                {
                    // Top-level categories are the ones whose ParentId equals "" exactly. A
                    // category with a null ParentId does not match and is left out of the tree.
                    parent.Children = BuildChildNode("", treeList, parent);
                }
                returnResult.First = true;
                returnResult.Second = parent;
            }
            catch (Exception exception)
            {
                nlog.Error(exception);
                returnResult.First = false;
                returnResult.Fourth = exception.Message;
            }
            this.ResponseWrite(returnResult, false);
        }
        /// <summary>
        /// Returns new nodes for every model whose ParentId equals nodeId, and fills each node's
        /// children by recursing on its Id. For example, A (parent ""), B (parent A) and C (parent
        /// A) give A with children B and C. Only the fields copied below are carried over, and the
        /// input objects are not changed. ParentId links must contain no cycle, because recursion
        /// stops only at a node with no children, and each call scans the whole list.
        /// </summary>
        private List<HospitalInfoCategoryModel> BuildChildNode(string nodeId,
                                                   List<HospitalInfoCategoryModel> models,
                                                   HospitalInfoCategoryModel root)
        {
            List<HospitalInfoCategoryModel> lstChild = new List<HospitalInfoCategoryModel>();
            // Siblings keep the order in which the service list holds them.
            var children = models.Where(g => g.ParentId == nodeId).ToList();
            HospitalInfoCategoryModel node;
            foreach (var childmodle in children)
            {
                node = new HospitalInfoCategoryModel();
                node.Id = childmodle.Id;
                node.Name = childmodle.Name;
                node.ParentId = childmodle.ParentId;
                node.GroupId = childmodle.GroupId;
                node.Text = childmodle.Text;
                node.WardCode = childmodle.WardCode;
                node.Belong = childmodle.Belong;
                node.OrderNo = childmodle.OrderNo;
                lstChild.Add(node);
                node.Children = BuildChildNode(node.Id, models, root);
            }

            return lstChild;
        }
        private void AddCategory(HttpRequest request, HttpResponse response)
        {
            var returnResult = new ResponseModel();
            try
            {
                // The category JSON comes from "data" together with the session Account, and First
                // is the service's result. ModifyCategory below does the same with ModifyCategory.
                var model = JsonHelper.DeserializeObject<HospitalInfoCategoryModel>(request.Params["data"]);
                UserModel m_User = HttpContext.Current.Session["USER"] as UserModel;
                HospitalInfoService hospitalInfoService = new HospitalInfoService();
                var result = hospitalInfoService.AddCategory(model, m_User.Account);
                returnResult.First = result;
            }
            catch (Exception exception)
            {
                nlog.Error(exception);
                returnResult.First = false;
                returnResult.Fourth = exception.Message;
            }
            this.ResponseWrite(returnResult, false);
        }
        private void ModifyCategory(HttpRequest request, HttpResponse response)
        {
            var returnResult = new ResponseModel();
            try
            {
                var model = JsonHelper.DeserializeObject<HospitalInfoCategoryModel>(request.Params["data"]);
                UserModel m_User = HttpContext.Current.Session["USER"] as UserModel;
                HospitalInfoService hospitalInfoService = new HospitalInfoService();
                var result = hospitalInfoService.ModifyCategory(model, m_User.Account);
                returnResult.First = result;
            }
            catch (Exception exception)
            {
                nlog.Error(exception);
                returnResult.First = false;
                returnResult.Fourth = exception.Message;
            }
            this.ResponseWrite(returnResult, false);
        }
        private void DeleteCategory(HttpRequest request, HttpResponse response)
        {
            var returnResult = new ResponseModel();
            try
            {
                var ids = JsonHelper.DeserializeObject<List<string>>(request.Params["ids"]);
                HospitalInfoService hospitalInfoService = new HospitalInfoService();
                // Along with the ids, the FTP host, user id and password from WebConfiguration are
                // passed to the service for this delete.
                var result = hospitalInfoService.DeleteCategory(ids, WebConfiguration.FtpHostIP, WebConfiguration.FtpUserID, WebConfiguration.FtpPassword);
                returnResult.First = result;
            }
            catch (Exception exception)
            {
                nlog.Error(exception);
                returnResult.First = false;
                returnResult.Fourth = exception.Message;
            }
            this.ResponseWrite(returnResult, false);
        }
        private void GetAllGroupInfo(HttpRequest request, HttpResponse response)
        {
            var returnResult = new ResponseModel();
            try
            {
                string groupName = request.Params["groupName"];
                int start = int.Parse(request.Params["start"]);
                int limit = int.Parse(request.Params["limit"]);
                UserModel m_User = HttpContext.Current.Session["USER"] as UserModel;
                // As in GetAllHospitalInfo, a blank groupName becomes "". The session user is
                // passed to the service along with the paging values.
                groupName = string.IsNullOrEmpty(groupName) || string.IsNullOrWhiteSpace(groupName) ? "" : groupName;
                HospitalInfoService hospitalInfoService = new HospitalInfoService();
                returnResult.First = true;
                returnResult.Second = hospitalInfoService.GetAllGroupInfo(start, limit, out var count, groupName, m_User);
                returnResult.Third = count;
            }
            catch (Exception exception)
            {
                nlog.Error(exception);
                returnResult.First = false;
                returnResult.Fourth = exception.Message;
            }
            ResponseWrite(returnResult, false);
        }

        private void GetMaxOrderNoFromGroupInfo(HttpRequest request, HttpResponse response)
        {
            var returnResult = new ResponseModel();
            try
            {

                HospitalInfoService hospitalInfoService = new HospitalInfoService();
                UserModel m_User = HttpContext.Current.Session["USER"] as UserModel;
                List<string> ids = new List<string>();
                // Reads up to 50000 groups from offset 0 for the session user with no name filter,
                // so the maximum below covers only those rows. count still gives the total in
                // Third.
                var orderno = hospitalInfoService.GetAllGroupInfo(0, 50000, out var count, "", m_User);
                // The next group order number is the highest existing OrderNo plus one, with a
                // null OrderNo counted as "0". For example, OrderNos "1", "3" and null give "4".
                // The result is written into the first row's OrderNo, and the client reads it from
                // there. If there are no groups, a single row with OrderNo "1" is returned. If an
                // OrderNo is not numeric, Convert throws and the catch reports First = false.
                if (orderno.Any())
                    orderno[0].OrderNo = (orderno.Max(a => Convert.ToInt32(a.OrderNo == null ? "0" : a.OrderNo)) + 1).ToString();
                returnResult.First = true;
                // The cast to object lets the conditional choose between the group list and an
                // anonymous array, which otherwise share no type.
                returnResult.Second = orderno.Any() ? (object)orderno : new[] { new { OrderNo = "1" } };
                returnResult.Third = count;
            }
            catch (Exception exception)
            {
                nlog.Error(exception);
                returnResult.First = false;
                returnResult.Fourth = exception.Message;
            }
            ResponseWrite(returnResult, false);
        }


        private void DeleteGroupInfo(HttpRequest request, HttpResponse response)
        {
            var returnResult = new ResponseModel();
            try
            {
                // ids arrives as a JSON string array, and First is the service's result.
                var ids = JsonHelper.DeserializeObject<List<string>>(request.Params["ids"]);
                HospitalInfoService hospitalInfoService = new HospitalInfoService();
                var result = hospitalInfoService.DeleteGroupInfo(ids);
                returnResult.First = result;
            }
            catch (Exception exception)
            {
                nlog.Error(exception);
                returnResult.First = false;
                returnResult.Fourth = exception.Message;
            }
            ResponseWrite(returnResult, false);
        }
        private void AddGroupInfo(HttpRequest request, HttpResponse response)
        {
            var returnResult = new ResponseModel();
            try
            {
                // The group JSON comes from "data" together with the session Account, and
                // ModifyGroupInfo below follows the same steps.
                var model = JsonHelper.DeserializeObject<HospitalInfoGroupModel>(request.Params["data"]);
                UserModel m_User = HttpContext.Current.Session["USER"] as UserModel;
                HospitalInfoService hospitalInfoService = new HospitalInfoService();
                var result = hospitalInfoService.AddGroupInfo(model, m_User.Account);
                returnResult.First = result;

            }
            catch (Exception exception)
            {
                nlog.Error(exception);
                returnResult.First = false;
                returnResult.Fourth = exception.Message;
            }
            ResponseWrite(returnResult, false);
        }
        private void ModifyGroupInfo(HttpRequest request, HttpResponse response)
        {
            var returnResult = new ResponseModel();
            try
            {
                var model = JsonHelper.DeserializeObject<HospitalInfoGroupModel>(request.Params["data"]);
                UserModel m_User = HttpContext.Current.Session["USER"] as UserModel;
                HospitalInfoService hospitalInfoService = new HospitalInfoService();
                var result = hospitalInfoService.ModifyGroupInfo(model, m_User.Account);
                returnResult.First = result;
            }
            catch (Exception exception)
            {
                nlog.Error(exception);
                returnResult.First = false;
                returnResult.Fourth = exception.Message;
            }
            ResponseWrite(returnResult, false);
        }
        public void UodateGroupInfoisdefaul(HttpRequest request, HttpResponse response)
        {
            var returnResult = new ResponseModel();
            try
            {
                // Only the "Id" parameter is read, with that exact casing. No session user is used
                // for this update, and First is the service's result.
                var Id = request.Params["Id"];
                HospitalInfoService hospitalInfoService = new HospitalInfoService();
                
                var result = hospitalInfoService.UodateGroupInfoisdefaul(Id);
                returnResult.First = result;
            }
            catch (Exception exception)
            {
                nlog.Error(exception);
                returnResult.First = false;
                returnResult.Fourth = exception.Message;
            }
            ResponseWrite(returnResult, false);
        }
        private void GetCanSelectedHospitalInfo(HttpRequest request, HttpResponse response)
        {
            var returnResult = new ResponseModel();
            try
            {
                // groupId is passed on as read, which may be null, and Second holds whatever the
                // service returns for that group.
                string groupId = request.Params["groupId"];
                HospitalInfoService hospitalInfoService = new HospitalInfoService();
                returnResult.First = true;
                returnResult.Second = hospitalInfoService.GetCanSelectedHospitalInfo(groupId);
            }
            catch (Exception exception)
            {
                nlog.Error(exception);
                returnResult.First = false;
                returnResult.Fourth = exception.Message;
            }
            ResponseWrite(returnResult, false);
        }
        private void GetAlreadySelectedHospitalInfo(HttpRequest request, HttpResponse response)
        {
            var returnResult = new ResponseModel();
            try
            {
                // Takes the same groupId parameter as GetCanSelectedHospitalInfo and returns the
                // service's already-selected list in Second.
                string groupId = request.Params["groupId"];
                HospitalInfoService hospitalInfoService = new HospitalInfoService();
                returnResult.First = true;
                returnResult.Second = hospitalInfoService.GetAlreadySelectedHospitalInfo(groupId);
            }
            catch (Exception exception)
            {
                nlog.Error(exception);
                returnResult.First = false;
                returnResult.Fourth = exception.Message;
            }
            ResponseWrite(returnResult, false);
        }
        private void SaveGroupHospitalInfoRel(HttpRequest request, HttpResponse response)
        {
            var returnResult = new ResponseModel();
            try
            {
                string groupId = request.Params["groupId"];
                // cateIds arrives as a JSON string array. The groupId, those ids and the session
                // Account go to the service in one call, and First is its result.
                List<string> cateIds = JsonHelper.DeserializeObject<List<string>>(request.Params["cateIds"]);
                UserModel m_User = HttpContext.Current.Session["USER"] as UserModel;
                HospitalInfoService hospitalInfoService = new HospitalInfoService();
                var result = hospitalInfoService.SaveGroupHospitalInfoRel(groupId, cateIds, m_User.Account);
                returnResult.First = result;
            }
            catch (Exception exception)
            {
                nlog.Error(exception);
                returnResult.First = false;
                returnResult.Fourth = exception.Message;
            }
            ResponseWrite(returnResult, false);
        }
    }
}
