/*
 * Lists, creates, deletes and imports layout templates, each stored as a subfolder of the
 * configured "templates" path that holds a json.json file. Process picks a handler from the
 * trimmed, lower-cased action parameter. Each handler fills a ResponseModel, with First as the
 * success flag, Second as the payload and Fourth as the error message, and then writes it. Create
 * and Destroy resolve names through GetPathByName so they stay inside the templates folder. Import
 * takes its name from the uploaded zip's folder instead.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Web.BehindCode.Utility;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;
using System.IO;
using RendaDex.Media.Service;
using System.Drawing.Drawing2D;
using ICSharpCode.SharpZipLib.Zip;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class TemplateResponder : BaseResponder, IResponder
    {
        /// <summary>
        /// A subfolder counts as a template only if it holds a file with exactly this name. Create
        /// writes this file and Import requires it.
        /// </summary>
        public const string JSON_FILE = "json.json";
        public const string IMAGE_FILE = "background.jpg";

        public string ID
        {
            get { return "template"; }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            // A missing action stays null, matches no case, and no response is written.
            string action = request.Params.Get("action");
            if (action != null)
                action = action.Trim().ToLower();

            switch (action)
            {
                case "read":
                    Read(request, response);
                    break;
                case "create":
                    Create(request, response);
                    break;
                // Callers must send the action spelled "destory" to reach Destroy.
                case "destory":
                    Destroy(request, response);
                    break;
                case "import":
                    Import(request, response);
                    break;
            }
        }

        /// <summary>
        /// Returns one entry per template folder: its folder name, the background taken from its
        /// JSON, and the whole JSON. Third stays 0 because count is never incremented.
        /// </summary>
        private void Read(HttpRequest request, HttpResponse response)
        {
            ResponseModel rm = new ResponseModel();
            try
            {
                string path = SystemPathConfiguration.GetByName("templates");
                path = HttpContext.Current.Server.MapPath(path);

                // Only direct subfolders are scanned. A missing templates root throws here and
                // yields First false.
                string[] directorys = Directory.GetDirectories(path);
                int count = 0;
                JArray jArr = new JArray();
                foreach (string dir in directorys)
                {
                    string[] files = Directory.GetFiles(dir);

                    string jsonFile = Array.Find(files, delegate(string file)
                    {
                        return Path.GetFileName(file) == JSON_FILE;
                    });

                    // 不存在配置文件，该目录不被认为是模板
                    if (jsonFile == null)
                        continue;
                        
                    JObject jo = new JObject();
                    // A single json.json that cannot be parsed aborts the whole listing, and only
                    // its error message is returned.
                    JObject jsonObj = JObject.Parse(File.ReadAllText(jsonFile));
                        
                    jo["name"] = Path.GetFileName(dir);
                    jo["background"] = jsonObj["background"];
                    jo["json"] = jsonObj;
                    jArr.Add(jo);
                }

                rm.First = true;
                rm.Second = jArr;
                rm.Third = count;
            }
            catch (Exception ex)
            {
                rm.First = false;
                rm.Fourth = ex.Message;
            }

            this.ResponseWrite(rm, false);
        }

        /// <summary>
        /// An existing folder with the same name is refused with Fifth set to 2. This lets callers
        /// tell a duplicate name apart from other failures, which leave Fifth unset.
        /// </summary>
        private void Create(HttpRequest request, HttpResponse response)
        {
            string name = request.Params.Get("name");
            string data = request.Params.Get("data");
            ResponseModel rm = new ResponseModel();
            try
            {
                string path = GetPathByName(name);

                if (Directory.Exists(path))
                {
                    rm.First = false;
                    rm.Fourth = "template name already exists";
                    rm.Fifth = 2;
                }
                else
                {
                    ProgramModel program = JsonHelper.DeserializeObject<ProgramModel>(data);

                    JObject obj = JObject.Parse(program.Json);

                    string background = null;
                    string path1 = null;

                    JArray arrayNew = new JArray();

                    // Only two top-level properties are reworked: a string background and the
                    // elements array. Every other property stays in obj unchanged.
                    foreach (var child in obj)
                    {
                        if (child.Value is JValue && child.Key == "background")
                        {
                            background = child.Value.ToString();
                            // An empty background leaves path1 null, so no image is copied and the
                            // empty value is saved as it came.
                            if (string.IsNullOrEmpty(background))
                                continue;

                            path1 = SystemPathConfiguration.GetByName("templates") + "/" + name + "/" + IMAGE_FILE;

                            // 背景必须是图片文件
                            using (System.Drawing.Image.FromFile(HttpContext.Current.Server.MapPath(background))) { }
                        }
                        // Containers are dropped and every other element loses its items. For
                        // elements [text, container, image] the template keeps [text, image].
                        if (child.Value is JArray && child.Key == "elements")
                        {
                            JArray array = child.Value as JArray;
                            for (int i = 0; i < array.Count; i++)
                            {
                                // Reparsing from text gives a detached copy, so removing items
                                // never alters the program's own JSON.
                                JObject objInner = JObject.Parse(array[i].ToString());

                                // 模板不需要保存重复模块
                                if (objInner["type"].ToString() == "container")
                                    continue;

                                objInner.Remove("items");
                                arrayNew.Add(objInner);
                            }
                        }
                    }
                    // This is set even when no elements property existed, so a saved template
                    // always has an elements array.
                    obj["elements"] = arrayNew;

                    // The folder is created only after every check in the loop has passed, and
                    // before the copy and the write that both need it.
                    Directory.CreateDirectory(path);

                    if (!string.IsNullOrEmpty(path1))
                    {
                        obj["background"] = path1;

                        File.Copy(HttpContext.Current.Server.MapPath(background), HttpContext.Current.Server.MapPath(path1));
                    }

                    string jsonFile = Path.Combine(path, JSON_FILE);
                    File.AppendAllText(jsonFile, obj.ToString());

                    rm.First = true;

                    JObject jo = new JObject();
                    jo["name"] = name;
                    // The response carries the original background path, while the saved JSON
                    // holds the copied one.
                    jo["background"] = background;
                    jo["json"] = obj;
                    rm.Second = jo;
                }
            }
            catch (Exception ex)
            {
                rm.First = false;
                rm.Fourth = ex.Message;
            }

            ResponseWrite(rm, false);
        }

        /// <summary>
        /// A missing folder still counts as success. An invalid name reports GetPathByName's
        /// message, and a failure while deleting reports "delete error".
        /// </summary>
        private void Destroy(HttpRequest request, HttpResponse response)
        {
            string name = request.Params.Get("name");
            ResponseModel rm = new ResponseModel();

            try
            {
                string path = GetPathByName(name);

                bool res = true;
                try
                {
                    if (Directory.Exists(path))
                        Directory.Delete(path, true);
                }
                catch
                {
                    res = false;
                }

                if (res)
                {
                    rm.First = true;
                }
                else
                {
                    rm.First = false;
                    rm.Fourth = "delete error";
                }
            }
            catch (Exception ex)
            {
                rm.First = false;
                rm.Fourth = ex.Message;
            }

            this.ResponseWrite(rm, false);
        }

        /// <summary>
        /// GetFullPath collapses ".." before the prefix test. With the root …\templates, the name
        /// "..\x" resolves to …\x, fails the test and throws. An empty name resolves to the root
        /// itself, which lacks the trailing separator and is refused too. A null name throws from
        /// Path.Combine.
        /// </summary>
        private string GetPathByName(string name)
        {
            string path = SystemPathConfiguration.GetByName("templates");
            path = Path.GetFullPath(HttpContext.Current.Server.MapPath(path));

            string fullPath = Path.GetFullPath(Path.Combine(path, name));
            // Appending one separator makes a sibling such as …\templates2 fail the test, even
            // though its text starts with …\templates.
            string prefix = path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("invalid template name");

            return fullPath;
        }

        /// <summary>
        /// The uploaded zip must hold exactly one top-level folder containing json.json. That
        /// folder is moved into the templates folder under its own name and returned in the same
        /// entry shape Read uses.
        /// </summary>
        private void Import(HttpRequest request, HttpResponse response)
        {
            ResponseModel rm = new ResponseModel();
            try
            {
                Guid guid = Guid.NewGuid();
                string tempDir = "/opt/temp/program/import/" + guid.ToString("D") + "/import";
                tempDir = request.MapPath(tempDir);

                if (Directory.Exists(tempDir))
                {
                    Directory.Delete(tempDir, true);
                }

                Directory.CreateDirectory(tempDir);

                // A request without an uploaded file throws here and reports the error message.
                HttpPostedFile file = request.Files[0];

                FastZip fz = new FastZip();
                // The file filter is a semicolon-separated list of regular expressions. Only
                // entries named json.json or background.jpg, at any depth, are extracted. Existing
                // files are overwritten.
                fz.ExtractZip(file.InputStream, tempDir, FastZip.Overwrite.Always, null, @"(^|[\\/])json\.json$;(^|[\\/])background\.jpg$", string.Empty, true, false);

                string[] dirs = Directory.GetDirectories(tempDir, "*", SearchOption.TopDirectoryOnly);

                bool containJson = false;
                // A zip with json.json at its root has no folder, and one with a/json.json and
                // b/json.json has two, so both are rejected.
                if (dirs.Length == 1)
                {
                    containJson = File.Exists(Path.Combine(dirs[0], JSON_FILE));
                }

                // A failed structure check answers First false with no message.
                if (containJson)
                {
                    string path = SystemPathConfiguration.GetByName("templates");
                    path = HttpContext.Current.Server.MapPath(path);

                    string name = Path.GetFileName(dirs[0]);

                    string packageName = Path.Combine(path, name);

                    // 模板名称重复
                    if (Directory.Exists(packageName))
                    {
                        rm.First = false;
                        rm.Fourth = "template name already exists";
                    }
                    else
                    {
                        // Directory.Move throws when the temporary folder and the templates folder
                        // are on different volumes. The error message is then returned.
                        Directory.Move(dirs[0], packageName);

                        string[] files = Directory.GetFiles(packageName);

                        string jsonFile = Array.Find(files, delegate(string file1)
                        {
                            return Path.GetFileName(file1) == JSON_FILE;
                        });

                        JObject jo = new JObject();
                        JObject jsonObj = JObject.Parse(File.ReadAllText(jsonFile));

                        jo["name"] = Path.GetFileName(packageName);
                        // background is passed on exactly as stored in the zip's JSON; it is not
                        // rewritten to a template path.
                        jo["background"] = jsonObj["background"];
                        jo["json"] = jsonObj;

                        rm.Second = jo;
                        rm.First = true;
                    }
                }
                else
                    rm.First = false;
            }
            catch (Exception ex)
            {
                rm.First = false;
                rm.Fourth = ex.Message;
            }

            this.ResponseWrite(rm, false);
        }
    }
}
