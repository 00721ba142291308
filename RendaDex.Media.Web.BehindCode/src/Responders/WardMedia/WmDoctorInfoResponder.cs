/*
 * Handles the doctor and nurse staff requests of the ward media web module: listing, deleting,
 * adding and updating staff records, bulk import from a spreadsheet, template lookup and
 * head-image upload. Process reads the action parameter and dispatches to one handler; each
 * handler fills a ResponseModel and writes it through ResponseWrite, with First as the outcome
 * flag, Second as the payload, Third as a total count and Fourth as the message text. Most
 * handlers catch any exception, log it through BaseResponder.nlog and report its message instead
 * of failing the request. The bulk import validates every row before it writes any record, then
 * inserts or updates each row keyed by staff number and department.
 */
#region using

using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.DB.WM;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
#endregion
namespace RendaDex.Media.Web.BehindCode.Responders.WardMedia
{
    public class WmDoctorInfoResponder : BaseResponder, IResponder
    {
        /// <summary>
        /// Overrides the base login check and always returns true for this responder.
        /// </summary>
        public override bool CheckLoginOrNot()
        {
            return true;
        }
        /// <summary>
        /// Fixed identifier that this responder exposes through IResponder.
        /// </summary>
        public String ID { get { return "DoctorInfo"; } }
        public void Process()
        {

            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // The action value is lowercased before matching, so "GetDoctor" and "getdoctor" reach
            // the same handler; an action that matches no case writes no response from this
            // method.
            string action = request.Params.Get("action").ToLower();
            switch (action)
            {
                case "getdoctor":
                    GetDoctor(request, response);
                    break;
                case "deletedoctor":
                    DeleteDoctor(request, response);
                    break;
                case "getwmdictionarybytype":
                    GetwmdictionaryByType(request, response);
                    break;
                case "adddoctor":
                    AddDoctor(request, response);
                    break;
                case "updatedoctor":
                    UpdateDoctor(request, response);
                    break;
                case "downloadpersonnelimporttemplate":
                    DownloadPersonneTemplate(request, response);
                    break;
                case "addlistdoctor":
                    AddIistDoctor(request, response);
                    break;
                case "uploaddoctorimage":
                    UploadDoctorImage(request, response);
                    break;
            }


        }


        /// <summary>
        /// Returns one page of staff records; the total count comes back through the service's out
        /// parameter so the client can page through the list.
        /// </summary>
        private void GetDoctor(HttpRequest request, HttpResponse response)
        {
            ResponseModel data = new ResponseModel();
            try
            {
                // int.Parse throws on a missing or non-numeric start or limit; the catch below
                // turns that into First = false with the parse message.
                int start = int.Parse(request.Params["start"]);
                int limit = int.Parse(request.Params["limit"]);
                String doctorName = request.Params["doctorName"];
                String doctorCode = request.Params["doctorCode"];
                String doctorType = request.Params["doctorType"];
                String deptCode = request.Params["deptCode"];
                String wardCode= request.Params["wardCode"];
                Int32 count;
                // The session user is read with "as", so it is null when the session holds no
                // UserModel; it is passed on as is.
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                WmDoctorInfoService service = ServiceManager.GetByType(typeof(WmDoctorInfoService)) as WmDoctorInfoService;
                // The service also receives the fixed resource directory "/opt/resources/doctor"
                // along with the filters and the user.
                IList<WmDoctorInfoModel> models = service.GetDoctor(start, limit, out count, wardCode, doctorName,doctorCode,deptCode, doctorType, "/opt/resources/doctor", user);
                data.First = true;
                data.Second = models;
                // Third carries the total match count, not the size of this page.
                data.Third = count;
            }
            catch(Exception ex)
            {
                BaseResponder.nlog.Error(ex);
                data.First = false;
                data.Fourth = ex.Message;
            }
            ResponseWrite(data);
        }

        /// <summary>
        /// Deletes the records whose ids arrive as a JSON array of strings in the ids parameter;
        /// First echoes the service's boolean result.
        /// </summary>
        public void DeleteDoctor(HttpRequest request, HttpResponse response)
        {
            ResponseModel data = new ResponseModel();
            try
            {
                List<string> ids = JsonHelper.DeserializeObject <List<string>>(request.Params["ids"]);
                // Unlike the read handlers, this one creates the service directly instead of
                // fetching it from ServiceManager.
                WmDoctorInfoService service = new WmDoctorInfoService();
                bool ds = service.DeleteDoctor(ids);
                data.First = ds;
            }
            catch(Exception ex)
            {
                BaseResponder.nlog.Error(ex);
                data.First = false;
                data.Fourth = ex.Message;
            }
            ResponseWrite(data);
        }

        /// <summary>
        /// Looks up dictionary entries of one type; start and limit are fixed at 0 and passed
        /// through to the service unchanged.
        /// </summary>
        public void GetwmdictionaryByType(HttpRequest request, HttpResponse response)
        {
            ResponseModel data = new ResponseModel();
            try
            {
                int start = 0;
                int limit = 0;
                String type = request.Params["type"];
                WmDoctorInfoService service = ServiceManager.GetByType(typeof(WmDoctorInfoService)) as WmDoctorInfoService;
                IList<WmDoctorInfoModel> models = service.GetwmdictionaryByType(start,limit,type);
                data.First = true;
                data.Second = models;
            }
            catch (Exception ex)
            {
                BaseResponder.nlog.Error(ex);
                data.First = false;
                data.Fourth = ex.Message;
            }
            ResponseWrite(data);
        }

        /// <summary>
        /// Adds one record deserialized from the JSON in the data parameter, stamped with the
        /// session user.
        /// </summary>
        public void AddDoctor(HttpRequest request,HttpResponse response)
        {
            ResponseModel data = new ResponseModel();
            try
            {
                WmDoctorInfoModel model =JsonHelper.DeserializeObject<WmDoctorInfoModel>(request.Params["data"]);
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                WmDoctorInfoService service = new WmDoctorInfoService();
                // The service returns a string, and only an empty string counts as failure. Any
                // other value, null included, sets First and Success to true.
                bool adddoctor = service.AddDoctor(model, user) != "";
                if (adddoctor)
                {
                    data.First = adddoctor;
                    data.Success = true;
                }
                else
                {
                    data.First = false;
                    // The empty result is reported as a duplicate: the same staff member may not
                    // appear twice in the same department.
                    data.Fourth = "同一个医护人员不允许在同一个科室重复";
                }

            }
            catch(Exception ex)
            {
                BaseResponder.nlog.Error(ex);
                data.First =false;
                data.Fourth = ex.Message;
            }
            ResponseWrite(data);
        }

        /// <summary>
        /// Updates one record from the JSON in the data parameter.
        /// </summary>
        public void UpdateDoctor(HttpRequest request, HttpResponse respoznse)
        {
            ResponseModel data = new ResponseModel();
            try
            {
                WmDoctorInfoModel model =JsonHelper.DeserializeObject<WmDoctorInfoModel>(request.Params["data"]);
                WmDoctorInfoService service = ServiceManager.GetByType(typeof(WmDoctorInfoService)) as WmDoctorInfoService;
                bool updatedoctor = service.UpdateDoctor(model);
                data.First = updatedoctor;
                // Success is set whenever the call returns without throwing; First carries the
                // service's own true or false result.
                data.Success = true;

            }
            catch (Exception ex)
            {
                BaseResponder.nlog.Error(ex);
                data.First = false;
                data.Fourth = ex.Message;
            }
            ResponseWrite(data);
        }

        /// <summary>
        /// Imports staff from an uploaded spreadsheet in two passes. The first pass checks the
        /// columns and every row, so any rejection happens before anything is written. The second
        /// pass saves the embedded pictures and inserts or updates each record. Every early return
        /// deletes the temporary copy of the upload.
        /// </summary>
        private void AddIistDoctor(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseModel = new ResponseModel();
            UserModel user = HttpContext.Current.Session["USER"] as UserModel;
            try
            {
                // Only the first uploaded file is used; with no file at all the handler stops
                // here.
                if (request.Files.Count < 1)
                {
                    responseModel.First = false;
                    responseModel.Fourth = "请上传信息文件";
                    responseModel.Success = false;
                    ResponseWrite(responseModel);
                    return;
                }
                // Physical picture folder; the import helper and the IsWithinFolder check both
                // resolve picture names against it.
                string path = request.MapPath("/wardmedia/doctor/picture");
                if (!Directory.Exists(request.MapPath("/wardmedia/doctor/picture")))
                {
                    Directory.CreateDirectory(request.MapPath("/wardmedia/doctor/picture"));
                }
                HttpPostedFile file = request.Files[0];
                // The temporary copy is named with a yyyyMMddHHmmss timestamp prefix plus the
                // client's file name with any directory part removed, e.g.
                // 20240101120000staff.xlsx, and any leftover file with that name is deleted first.
                string text = Path.Combine(Path.GetTempPath(), DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetFileName(file.FileName));
                if (File.Exists(text))
                {
                    File.Delete(text);
                }
                file.SaveAs(text);
                string imgPath = "/wardmedia/doctor/picture";
                DataTable dataTable = new DataTable();
                Dictionary<string, System.Drawing.Image> dictionary = new Dictionary<string, System.Drawing.Image>();
                // Import fills the DataTable with the sheet rows and the dictionary with embedded
                // images keyed by their target path in the picture folder; a false return means
                // the sheet could not be read.
                if (!ExcelFileHelper.Import(text, 8, out dataTable, request.MapPath(imgPath), out dictionary))
                {
                    responseModel.First = false;
                    responseModel.Fourth= "文件数据读取错误!请检查文件是否损坏;列头名称是否重复等.";
                    File.Delete(text);
                    ResponseWrite(responseModel);
                    return;
                }
                // Each required column is checked in turn: staff number, name, title, staff type,
                // department, ward, sex and introduction. The first missing one is named in the
                // message and stops the import.
                if (dataTable.Columns.Cast<DataColumn>().Where(x => x.ColumnName == "工号").Count() < 1)
                {

                    responseModel.First = false;
                    responseModel.Success = false;
                    responseModel.Fourth = "工号 列不存在";
                    File.Delete(text);
                    ResponseWrite(responseModel);
                    return;
                }
                if (dataTable.Columns.Cast<DataColumn>().Where(x => x.ColumnName == "姓名").Count() < 1)
                {
                    responseModel.First = false;
                    responseModel.Success = false;
                    responseModel.Fourth = "姓名 列不存在";
                    File.Delete(text);
                    ResponseWrite(responseModel);
                    return;
                }
                if (dataTable.Columns.Cast<DataColumn>().Where(x => x.ColumnName == "职称").Count() < 1)
                {
                    responseModel.First = false;
                    responseModel.Success = false;
                    responseModel.Fourth = "职称 列不存在";
                    File.Delete(text);
                    ResponseWrite(responseModel);
                    return;
                }
                if (dataTable.Columns.Cast<DataColumn>().Where(x => x.ColumnName == "人员类型").Count() < 1)
                {
                    responseModel.First = false;
                    responseModel.Success = false;
                    responseModel.Fourth = "人员类型 列不存在";
                    File.Delete(text);
                    ResponseWrite(responseModel);
                    return;
                }
                if (dataTable.Columns.Cast<DataColumn>().Where(x => x.ColumnName == "科室").Count() < 1)
                {
                    responseModel.First = false;
                    responseModel.Success = false;
                    responseModel.Fourth = "科室 列不存在";
                    File.Delete(text);
                    ResponseWrite(responseModel);
                    return;
                }
                if (dataTable.Columns.Cast<DataColumn>().Where(x => x.ColumnName == "病区").Count() < 1)
                {
                    responseModel.First = false;
                    responseModel.Success = false;
                    responseModel.Fourth = "病区 列不存在";
                    File.Delete(text);
                    ResponseWrite(responseModel);
                    return;
                }
                if (dataTable.Columns.Cast<DataColumn>().Where(x => x.ColumnName == "性别").Count() < 1)
                {
                    responseModel.First = false;
                    responseModel.Success = false;
                    responseModel.Fourth = "性别 列不存在";
                    File.Delete(text);
                    ResponseWrite(responseModel);
                    return;
                }
                 
                if (dataTable.Columns.Cast<DataColumn>().Where(x => x.ColumnName == "简介").Count() < 1)
                {
                    responseModel.First = false;
                    responseModel.Success = false;
                    responseModel.Fourth = "简介 列不存在";
                    File.Delete(text);
                    ResponseWrite(responseModel);
                    return;
                }

                WmDoctorInfoService wmDoctorInfoService = new WmDoctorInfoService();
                List<WmDoctorInfoModel> list = new List<WmDoctorInfoModel>();
                foreach (DataRow item in dataTable.AsEnumerable())
                {
                    WmDoctorInfoModel wmDoctorInfoModel = new WmDoctorInfoModel();
                    // Every cell is converted to a string and trimmed, so a cell holding only
                    // spaces counts as blank in the checks below.
                    wmDoctorInfoModel.DoctorName = item["姓名"].ToString().Trim();
                    wmDoctorInfoModel.DoctorTitle = item["职称"].ToString().Trim();
                    wmDoctorInfoModel.DeptCode = item["科室"].ToString().Trim();
                    wmDoctorInfoModel.WardCode = item["病区"].ToString().Trim();
                    wmDoctorInfoModel.DoctorType = item["人员类型"].ToString().Trim();
                    wmDoctorInfoModel.Introduction = item["简介"].ToString().Trim();
                    wmDoctorInfoModel.Sex = item["性别"].ToString().Trim();
                    wmDoctorInfoModel.DoctorCode = item["工号"].ToString().Trim();
                    // Rows without a staff number are skipped silently, so blank trailing rows in
                    // the sheet do not abort the import.
                    if (string.IsNullOrWhiteSpace(wmDoctorInfoModel.DoctorCode))
                    {
                        continue;
                    }
                    // A row that has a staff number but lacks a name, department, ward or staff
                    // type rejects the whole file; nothing has been written yet at this point.
                    if (string.IsNullOrWhiteSpace(wmDoctorInfoModel.DoctorName))
                    {
                        responseModel.First = false;
                        responseModel.Success = false;
                        responseModel.Fourth = "人员名称为空,修改后重新导入";
                        File.Delete(text);
                        ResponseWrite(responseModel);
                        return;
                    }
                    if (string.IsNullOrWhiteSpace(wmDoctorInfoModel.DeptCode))
                    {
                        responseModel.First = false;
                        responseModel.Success = false;
                        responseModel.Fourth = "科室ID为空,修改后重新导入";
                        File.Delete(text);
                        ResponseWrite(responseModel);
                        return;
                    }
                    if (string.IsNullOrWhiteSpace(wmDoctorInfoModel.WardCode))
                    {
                        responseModel.First = false;
                        responseModel.Success = false;
                        responseModel.Fourth = "病区ID为空,修改后重新导入";
                        File.Delete(text);
                        ResponseWrite(responseModel);
                        return;
                    }
                    if (string.IsNullOrWhiteSpace(wmDoctorInfoModel.DoctorType))
                    {
                        responseModel.First = false;
                        responseModel.Success = false;
                        responseModel.Fourth = "人员类型为空,修改后重新导入";
                        File.Delete(text);
                        ResponseWrite(responseModel);
                        return;
                    }
                    // The service's "0" result is treated as "ward not found", and the message
                    // names the ward code as entered in the sheet.
                    if ("0" == wmDoctorInfoService.SelectWardByWardCode(wmDoctorInfoModel.WardCode))
                    {
                        responseModel.First = false;
                        responseModel.Success = false;
                        responseModel.Fourth = string.Format("病区【{0}】不存在,请重新输入", wmDoctorInfoModel.WardCode);
                        File.Delete(text);
                        ResponseWrite(responseModel);
                        return;
                    }
                    if ("0" == wmDoctorInfoService.SelectDeptByDeptCode(wmDoctorInfoModel.DeptCode))
                    {
                        responseModel.First = false;
                        responseModel.Success = false;
                        responseModel.Fourth = string.Format("科室【{0}】不存在,请重新输入", wmDoctorInfoModel.DeptCode);
                        File.Delete(text);
                        ResponseWrite(responseModel);
                        return;
                    }
                    // A picture name is kept only when the sheet has all three picture columns,
                    // the name is not blank and it resolves inside the picture folder; otherwise
                    // the row is imported without a picture.
                    if (dataTable.Columns.Contains("pictureName") && !string.IsNullOrWhiteSpace(item["pictureName"].ToString()) && dataTable.Columns.Contains("pictureSize") && dataTable.Columns.Contains("pictureFormat") && IsWithinFolder(path, item["pictureName"].ToString()))
                    {
                        wmDoctorInfoModel.PictureName = item["pictureName"].ToString();
                    }
                    list.Add(wmDoctorInfoModel);
                }
                // Reached when every row was skipped for a blank staff number.
                if (list.Count == 0)
                {
                    responseModel.Fourth = "上传的文件没有人员数据，请录入数据后上传";
                    responseModel.Success = false;
                    File.Delete(text);
                    ResponseWrite(responseModel);
                    return;
                }
                // Second pass: runs only after every row has passed validation.
                for (int i = 0; i < list.Count; i++)
                {
                    if (dictionary != null)
                    {
                        System.Drawing.Image value = null;

                        // The image is looked up by its full path in the picture folder, matching
                        // the keys the import helper used; after it is written to disk it is
                        // disposed.
                        if (!string.IsNullOrEmpty(list[i].PictureName) && dictionary.TryGetValue(Path.Combine(path, list[i].PictureName), out value))
                        {
                            value.Save(Path.Combine(path, list[i].PictureName));
                            value.Dispose();
                            value = null;
                        }
                    }
                    // HeadImgPath is set from the picture name even when the dictionary held no
                    // image for it.
                    if(!string.IsNullOrWhiteSpace(list[i].PictureName))
                    {
                        list[i].HeadImgPath = "/wardmedia/doctor/picture/" + list[i].PictureName;                                               
                    }
                    // OrderNo follows the position among accepted rows: if the first sheet row was
                    // skipped for a blank staff number, the second sheet row gets "1".
                    list[i].OrderNo = (i + 1).ToString();
                    // Records are matched on staff number plus department, so one staff number
                    // listed under two departments yields two records. A non-empty id means
                    // update; otherwise a new record is added.
                    if (wmDoctorInfoService.SelectDoctorInfoByDoctorCode(list[i].DoctorCode, list[i].DeptCode) != "")
                    {
                        list[i].Id = wmDoctorInfoService.SelectDoctorInfoByDoctorCode(list[i].DoctorCode, list[i].DeptCode);
                        bool laa  = wmDoctorInfoService.UpdateDoctor(list[i]);
                    }
                    else
                    {
                       bool lll=  wmDoctorInfoService.AddDoctor(list[i], user) != "";
                    }
                }
                // The response reports success once every row has been processed; the individual
                // update and add results are not inspected.
                File.Delete(text);
                responseModel.First = true;
                responseModel.Success = true;
                ResponseWrite(responseModel);
            }
            catch (Exception ex)
            {
                BaseResponder.nlog.Error(ex);
                responseModel.First = false;
                responseModel.Fourth = ex.Message;
                ResponseWrite(responseModel);
            }
        }

        /// <summary>
        /// Checks that fileName, combined with folder, resolves to a path inside folder, so names
        /// such as "..\x.png" or an absolute path elsewhere are rejected.
        /// </summary>
        private static bool IsWithinFolder(string folder, string fileName)
        {
            // Any trailing separators are trimmed and exactly one is appended, so for a folder of
            // C:\site\picture the prefix is C:\site\picture\ and a sibling such as
            // C:\site\picture2\a.png does not match.
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // Path.GetFullPath collapses ".." segments before the comparison. For example,
            // "..\a.png" becomes C:\site\a.png, which lacks the prefix and returns false, while
            // "a.png" becomes C:\site\picture\a.png and returns true.
            string full = Path.GetFullPath(Path.Combine(folder, fileName));
            // The comparison ignores case.
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reports whether the staff import template exists and, if it does, returns its
        /// site-relative path rather than the physical path so the client can request it.
        /// </summary>
        private void DownloadPersonneTemplate(HttpRequest request, HttpResponse response)
        {
            ResponseModel data = new ResponseModel();
            try
            {
                string text = "/wardmedia/TemplatePath/人员导入模板.xlsx";
                if (!File.Exists(request.MapPath(text)))
                {
                    // A missing template sets only First = false, with no message.
                    data.First = false;
                }
                else
                {
                    data.First = true;
                    data.Second = text;
                }
            }
            catch (Exception ex)
            {
                BaseResponder.nlog.Error(ex);
                data.First = false;
                data.Fourth = ex.Message;
            }
            ResponseWrite(data);
        }

        /// <summary>
        /// Saves one uploaded head image under a new random name and returns its site-relative path
        /// for the client to store as the record's image path.
        /// </summary>
        private void UploadDoctorImage(HttpRequest request, HttpResponse response)
        {
            ResponseModel data = new ResponseModel();
            UserModel user = HttpContext.Current.Session["USER"] as UserModel;
            try
            {
                if (!Directory.Exists(request.MapPath("/wardmedia/doctor/picture")))
                {
                    Directory.CreateDirectory(request.MapPath("/wardmedia/doctor/picture"));
                }

                // The image is read from the form field named "Image".
                HttpPostedFile f = request.Files["Image"];

                string sFile = Path.GetFileName(f.FileName);
                string ext = Path.GetExtension(sFile).ToLowerInvariant();
                // The extension is lowercased before the allow-list check, so ".JPG" is accepted
                // and ".tiff" is rejected.
                if (!new[] { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".ico", ".webp" }.Contains(ext))
                {
                    data.First = false;
                    data.Success = false;
                    data.Fourth = "不支持的图片格式";
                    ResponseWrite(data);
                    return;
                }
                // Only the extension is kept from the client's file name; the stored name comes
                // from StringHelper.GetRadomFileName.
                string fileName = StringHelper.GetRadomFileName();
                string sPath = "/wardmedia/doctor/picture/" + fileName + ext;
                string filePath = request.MapPath(sPath);
                string filePath2x = Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath));
                f.SaveAs(filePath);
                data.First = true;
                data.Success = true;
                // Backslashes are replaced so the returned path always uses forward slashes.
                data.Second = sPath.Replace(@"\","/");
            }
            catch (Exception ex)
            {
                BaseResponder.nlog.Error(ex);
                data.First = false;
                data.Fourth = ex.Message;
                data.Success = false;
            }
            ResponseWrite(data);

        }
    }
}
