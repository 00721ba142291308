/*
 * Parses the request's date range, queries ProgramService for the matching action log entries and
 * has LogResponder.SaveCSV write them to the mapped physical path of a new per-export folder. On
 * success the virtual path goes in Second. Any failure, including a date that cannot be parsed, is
 * logged and its message is returned in Fourth.
 */
using System;
using System.Web;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Service;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public partial class TaskResponder
    {
        /// <summary>
        /// Writes the action log of the dates, business types and keyword to a CSV file under the
        /// web root and answers its path.
        /// </summary>
        private void ExportActionLog(HttpRequest request, HttpResponse response)
        {
            ResponseModel resp = new ResponseModel();
            try
            {
                DateTime beginDate = DateTime.Parse(request.Params.Get("beginDate"));
                // Any time on the end day becomes 23:59:59 of that same day, so the whole end day
                // is included in the query.
                DateTime endDate = DateTime.Parse(request.Params.Get("endDate")).Date.AddDays(1).AddSeconds(-1);
                ProgramService ps = ServiceManager.GetByType(typeof(ProgramService)) as ProgramService;
                var logs = ps.FindActionLog(request.Params.Get("businessTypes"), request.Params.Get("keyword"), beginDate, endDate, "");
                // A new GUID folder for each export keeps files from concurrent exports apart,
                // even when their date ranges are identical.
                string fileName = "/opt/temp/export/log/" + Guid.NewGuid().ToString("D") + "/" + beginDate.ToString("yyyy-MM-dd") + " ~ " + endDate.ToString("yyyy-MM-dd") + ".csv";
                new LogResponder().SaveCSV(logs, request.MapPath(fileName));
                resp.First = true;
                resp.Second = fileName;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                resp.First = false;
                resp.Fourth = e.Message;
            }
            this.ResponseWrite(resp);
        }
    }
}
