/*
 * Returns the byte sizes of a set of site files named by virtual paths, as a JSON dictionary from
 * path to length. Paths are de-duplicated first, and each one is mapped to a physical file. Any
 * path that cannot be read is reported as 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RendaDex.Media.Serialization;
using NLog;
using RendaDex.Media.Utility;
using System.Web;
using RendaDex.Media.Model.Constant;
using RendaDex.Media.Model.Web;
using System.Web.UI;
using System.IO;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class FileInformationResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get
            {
                return "fileInfo";
            }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            string action = request.Params.Get("action");
            switch (action)
            {
                case "getfilessize":
                    GetFilesSize(request, response);
                    break;
            }
        }

        private void GetFilesSize(HttpRequest request, HttpResponse response)
        {
            string paramsString = request.Params.Get("data");
            ResponseModel responseModel = new ResponseModel();
            // The JSON array is parsed outside the try, so malformed data throws out of the
            // handler rather than producing a failure response.
            List<string> paths = JsonHelper.DeserializeObject<List<string>>(paramsString);
            // Distinct is required because Dictionary.Add throws on a repeated key. With it, [a,
            // a, b] yields two entries.
            IEnumerable<string> distinctPaths=paths.Distinct();
            try
            {
                Dictionary<string, long> results = new Dictionary<string, long>();
                foreach (string path in distinctPaths)
                {
                    try
                    {
                        System.IO.FileInfo info = new System.IO.FileInfo(request.MapPath(path));
                        results.Add(path, info.Length);
                    }
                    catch
                    {
                        // A missing, unmappable or unreadable path records 0, so clients cannot
                        // tell it from an empty file.
                        results.Add(path, 0);
                    }
                }
                responseModel.Second = results;
                responseModel.First = true;

            }
            catch (Exception ex)
            {
                responseModel.First = false;
                responseModel.Fourth = ex.Message;
            }
            ResponseWrite(responseModel);
        }
    }
}
