/*
 * Manages layout templates stored as subfolders of the configured "templates" path, each marked by
 * a json.json file. Process gates every action on CheckPermission before dispatching. Read lists
 * the templates, Create saves one from a posted program, Destroy deletes one, and Import unpacks
 * one from an uploaded zip. Create and Destroy resolve names through GetPathByName, which keeps
 * them inside the templates folder. Every handler reports through a ResponseModel: First for
 * success, Second for data and Fourth for an error message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.SessionState;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Constant;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Utility;
using ICSharpCode.SharpZipLib.Zip;


namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class TemplateResponder : BaseResponder, IResponder
    {

        /// <summary>
        /// json.json marks a folder as a template. Read skips folders without it, and Import
        /// rejects zips lacking it.
        /// </summary>
        public const string JSON_FILE = "json.json";
        public const string IMAGE_FILE = "background.jpg";


        public string ID
        {
            get { return "template"; }
        }

        /// <summary>
        /// Each handler runs only when CheckPermission(this.CommonPermission, true) returns true. A
        /// null or unknown action does nothing.
        /// </summary>
        public void Process()
        {
            var request = HttpContext.Current.Request;
            var response = HttpContext.Current.Response;
            var action = request.Params.Get("action");
            if (null != action)
            {
                action = action.Trim().ToLower();
            }

            switch (action)
            {
                case "read":
                    if (CheckPermission(this.CommonPermission, true))
                        Read(request, response);
                    break;

                case "create":
                    if (CheckPermission(this.CommonPermission, true))
                        Create(request, response);
                    break;

                // The action must be spelled "destory" to reach Destroy.
                case "destory":
                    if (CheckPermission(this.CommonPermission, true))
                        Destroy(request, response);
                    break;

                case "import":
                    if (CheckPermission(this.CommonPermission, true))
                        Import(request, response);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Each entry holds the folder name, the background from the folder's JSON and the full
        /// JSON. total is never changed, so Third is always 0.
        /// </summary>
        private void Read(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            try
            {
                string templatesPath = SystemPathConfiguration.GetByName("templates");
                templatesPath = HttpContext.Current.Server.MapPath(templatesPath);
                // A missing templates folder throws here, and the failure is reported with First
                // false.
                string[] directories = Directory.GetDirectories(templatesPath);
                int total = 0;
                JArray data = new JArray();
                foreach (string item in directories)
                {
                    string[] files = Directory.GetFiles(item);
                    string jsonFilePath = Array.Find(files, file => (Path.GetFileName(file) == JSON_FILE));
                    if (null == jsonFilePath)
                    {
                        continue;
                    }
                    JObject module = new JObject();
                    // One json.json that cannot be parsed fails the whole listing.
                    JObject json = JObject.Parse(File.ReadAllText(jsonFilePath));
                    module["name"] = Path.GetFileName(item);
                    module["background"] = json["background"];
                    module["json"] = json;
                    data.Add(module);
                }
                result.First = true;
                result.Second = data;
                result.Third = total;
            }
            catch (Exception ex)
            {
                result.First = false;
                result.Fourth = ex.Message;
            }
            this.ResponseWrite(result);
        }

        /// <summary>
        /// A duplicate name is reported with Fifth set to 2, which no other failure path sets.
        /// </summary>
        private void Create(HttpRequest request, HttpResponse response)
        {
            string name = request.Params.Get("name");
            string data = request.Params.Get("data");
            ResponseModel result = new ResponseModel();
            try
            {
                string templatePath = GetPathByName(name);
                if (Directory.Exists(templatePath))
                {
                    result.First = false;
                    result.Fourth = "template name already exists";
                    result.Fifth = 2;

                }
                else
                {
                    ProgramModel program = JsonHelper.DeserializeObject<ProgramModel>(data);

                    JObject json = JObject.Parse(program.Json);
                    string backgroundFilePath = null;
                    string outputFilePath = null;

                    //删除容器中的items，只保存绝对定位的元素
                    JArray elements = new JArray();
                    // Only the string background and the elements array are reworked; other
                    // top-level properties pass through untouched.
                    foreach (KeyValuePair<string, JToken> item in json)
                    {
                        if (item.Value is JValue && item.Key == "background")
                        {
                            backgroundFilePath = item.Value.ToString();
                            if (string.IsNullOrEmpty(backgroundFilePath))
                            {
                                continue;
                            }
                            // The check looks only at the extension of the mapped path, ignoring
                            // case. "/upload/a.PNG" gives ".png" and passes, while "/upload/a.txt"
                            // throws and returns "invalid background file".
                            string backgroundExt = Path.GetExtension(HttpContext.Current.Server.MapPath(backgroundFilePath)).ToLowerInvariant();
                            // The rejection happens inside the loop, before the template folder is
                            // created, so a refused background leaves nothing on disk.
                            if (Array.IndexOf(new[] { ".jpg", ".jpeg", ".png", ".bmp", ".gif" }, backgroundExt) < 0)
                            {
                                throw new ArgumentException("invalid background file");
                            }
                            // The copy is always named background.jpg, so a .png source is stored
                            // under that name too.
                            outputFilePath = SystemPathConfiguration.GetByName("templates") + "/" + name + "/background.jpg";
                        }

                        if (item.Value is JArray && item.Key == "elements")
                        {
                            JArray JA = item.Value as JArray;
                            for (int i = 0; i < JA.Count; i++)
                            {
                                // Reparsing from text yields a detached copy, so the removal below
                                // leaves the program's JSON intact.
                                JObject element = JObject.Parse(JA[i].ToString());
                                // An element with no type throws here and aborts the create before
                                // any folder exists.
                                if (element["type"].ToString() == "container")
                                {
                                    continue;
                                }
                                element.Remove("items");
                                elements.Add(element);
                            }
                        }
                    }
                    // The whole elements array is replaced, and it becomes empty when the program
                    // had none.
                    json["elements"] = elements;

                    //创建模板目录
                    Directory.CreateDirectory(templatePath);

                    //复制图像文件,修改数据中的图像路径
                    if (!string.IsNullOrEmpty(outputFilePath))
                    {
                        json["background"] = outputFilePath;
                        // The source is the program's background mapped to disk. The target sits
                        // inside the folder just created, so it does not exist yet.
                        File.Copy(HttpContext.Current.Server.MapPath(backgroundFilePath), HttpContext.Current.Server.MapPath(outputFilePath));
                    }

                    //生成json文件
                    string jsonPath = Path.Combine(templatePath, JSON_FILE);
                    File.AppendAllText(jsonPath, json.ToString());

                    result.First = true;
                    JObject module = new JObject();
                    module["name"] = name;
                    // The response keeps the program's original background path, while the saved
                    // JSON points at the template's copy.
                    module["background"] = backgroundFilePath;
                    module["json"] = json;

                    result.Second = module;
                }

            }
            catch (Exception ex)
            {
                result.First = false;
                result.Fourth = ex.Message;
            }
            this.ResponseWrite(result);
        }

        /// <summary>
        /// Removes the template folder recursively. A folder that does not exist still counts as
        /// success. A name refused by GetPathByName reports that message, and a failure while
        /// deleting reports "delete error".
        /// </summary>
        private void Destroy(HttpRequest request, HttpResponse response)
        {
            string name = request.Params.Get("name");
            ResponseModel result = new ResponseModel();
            try
            {
                string path = GetPathByName(name);
                bool isSucess = true;
                try
                {
                    if (Directory.Exists(path))
                        Directory.Delete(path, true);
                }
                catch
                {
                    isSucess = false;
                }

                if (isSucess)
                {
                    result.First = true;
                }
                else
                {
                    result.First = false;
                    result.Fourth = "delete error";
                }
            }
            catch (Exception ex)
            {
                result.First = false;
                result.Fourth = ex.Message;
            }
            this.ResponseWrite(result);
        }

        /// <summary>
        /// The name is combined with the templates root and normalized, so ".." segments are
        /// resolved before checking. With the root …\templates, "a" gives …\templates\a and is
        /// accepted, while "..\b" gives …\b and throws.
        /// </summary>
        private string GetPathByName(string name)
        {
            string templatesPath = SystemPathConfiguration.GetByName("templates");
            templatesPath = HttpContext.Current.Server.MapPath(templatesPath);
            string basePath = Path.GetFullPath(templatesPath);
            string dataPath = Path.GetFullPath(Path.Combine(basePath, name));
            // The separator is added only when missing, so a sibling such as …\templates2\a does
            // not pass as being inside …\templates.
            string baseWithSeparator = basePath.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? basePath
                : basePath + Path.DirectorySeparatorChar;
            if (!dataPath.StartsWith(baseWithSeparator, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("invalid template name");
            }
            return dataPath;
        }

        /// <summary>
        /// Accepts a zip holding one top-level folder with json.json and moves that folder into the
        /// templates folder under its own name.
        /// </summary>
        private void Import(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            try
            {
                //创建用于解压文件的临时目录
                Guid guid = Guid.NewGuid();
                string inputPath = "/opt/temp/program/import/" + guid.ToString("D") + "/import";
                inputPath = request.MapPath(inputPath);
                // The GUID is new for each request, so this removal only matters if a folder with
                // that name is already present.
                if (Directory.Exists(inputPath))
                {
                    Directory.Delete(inputPath, true);
                }
                Directory.CreateDirectory(inputPath);

                // A request with no uploaded file throws here, and the error message is returned.
                HttpPostedFile programFile = request.Files[0];
                FastZip zip = new FastZip();
                // Only entries whose names end in json.json or background.jpg, at any depth, are
                // extracted. With Overwrite.Never, an entry whose target file already exists is
                // skipped, so a repeated path keeps its first copy.
                zip.ExtractZip(programFile.InputStream, inputPath, FastZip.Overwrite.Never, null, @"(^|[\\/])json\.json$;(^|[\\/])background\.jpg$", string.Empty, true, false);

                //判断模板是否合法
                string[] directories = Directory.GetDirectories(inputPath, "*", SearchOption.TopDirectoryOnly);
                bool isValid = false;
                // Zero or several top-level folders are invalid. A zip with json.json at its root,
                // or with two folders, is refused.
                if (directories.Length == 1)
                {
                    isValid = File.Exists(Path.Combine(directories[0], JSON_FILE));
                }

                // An invalid package answers First false with no message.
                if (isValid)
                {
                    string templatesPath = SystemPathConfiguration.GetByName("templates");
                    templatesPath = HttpContext.Current.Server.MapPath(templatesPath);
                    // The template name is the zip's single folder name, and an existing template
                    // of that name is refused.
                    string templatePath = Path.Combine(templatesPath, Path.GetFileName(directories[0]));
                    if (Directory.Exists(templatePath))
                    {
                        result.First = false;
                        result.Fourth = "template name already exists";
                    }
                    else
                    {
                        Directory.Move(directories[0], templatePath);


                        string[] files = Directory.GetFiles(templatePath);
                        // This lookup always succeeds, because json.json was confirmed before the
                        // move.
                        string jsonFilePath = Array.Find(files, file => (Path.GetFileName(file) == JSON_FILE));
                        JObject module = new JObject();
                        JObject json = JObject.Parse(File.ReadAllText(jsonFilePath));
                        module["name"] = Path.GetFileName(templatePath);
                        module["background"] = json["background"];
                        module["json"] = json;
                        result.Second = module;
                        result.First = true;
                    }


                }
                else
                    result.First = false;
            }
            catch (Exception ex)
            {
                result.First = false;
                result.Fourth = ex.Message;
            }
            this.ResponseWrite(result);
        }
    }
}
