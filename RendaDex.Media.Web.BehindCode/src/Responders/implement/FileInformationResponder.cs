/*
 * Answers "getfilessize" requests with a map from each requested virtual path to its size in
 * bytes. Paths arrive as a JSON array, are deduplicated, mapped to server paths and measured. An
 * entry that cannot be measured counts as zero rather than failing the whole request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Linq;

using RendaDex.Media.Model.Web;
using RendaDex.Media.Constant;
using RendaDex.Media.Serialization;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class FileInformationResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get { return "fileInfo"; }
        }

        public void Process()
        {
            var request = HttpContext.Current.Request;
            var response = HttpContext.Current.Response;

            string action = request.Params.Get("action");
            switch (action)
            {
                case "getfilessize":
                    if (CheckPermission(CommonPermission, true)) GetFilesSize(request, response);
                    break;
            }
        }

        private void GetFilesSize(HttpRequest request, HttpResponse response)
        {
            var data = request.Params.Get("data");
            var getMediFileSizeResult = new ResponseModel();
            var files = JsonHelper.DeserializeObject<List<string>>(data);
            // Duplicates must be removed because Dictionary.Add throws on a repeated key, so
            // ["a.mp4","a.mp4","b.mp4"] gives two entries; Distinct is case-sensitive, so "A.mp4"
            // and "a.mp4" stay separate.
            var files_distinct = files.Distinct();
            try
            {
                var fileSizeDict = new Dictionary<string, long>();
                foreach (var file in files_distinct)
                {
                    try
                    {
                        // If MapPath or Length throws because of a bad path, a missing file or
                        // denied access, the catch records 0, so an unreadable file looks the same
                        // as an empty one.
                        var fileInfo = new FileInfo(request.MapPath(file));
                        fileSizeDict.Add(file, fileInfo.Length);
                    }
                    catch
                    {
                        fileSizeDict.Add(file, 0);
                    }
                }
                getMediFileSizeResult.Second = fileSizeDict;
                getMediFileSizeResult.First = true;
            }
            catch (Exception ex)
            {
                getMediFileSizeResult.First = false;
                getMediFileSizeResult.Fourth = ex.Message;
            }
            ResponseWrite(getMediFileSizeResult);
        }
    }
}
