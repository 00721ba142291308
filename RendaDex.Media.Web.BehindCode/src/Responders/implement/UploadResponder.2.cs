/*
 * Handles "upload" requests. Process reads the action parameter and sends it either to UploadFile,
 * which stores a posted file under the session user's upload folder, or to FileInfo, which reports
 * a stored file's length and size. Both measure media length the same way: GetVideoOrMusicLength
 * runs ffmpeg.exe on the file and scrapes the Duration text from its error stream, then GetSeconds
 * turns that clock text into seconds. Every reply goes out through ResponseWrite as a
 * ResponseModel whose First field is the success flag.
 */
namespace RendaDex.Media.Web.BehindCode.Responders.implement {
    using NLog;
    using RendaDex.Media.Model.DB;
    using RendaDex.Media.Model.Web;
    using RendaDex.Media.Web.BehindCode.Constant;
    using RendaDex.Media.Web.BehindCode.Responders;
    using RendaDex.Media.Web.BehindCode.Utility;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Text.RegularExpressions;
    using System.Web;

    public class UploadResponder : BaseResponder, IResponder {
        public string ID {
            get {
                return "upload";
            }
        }

        public void Process() {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            string str = request.Params["action"];
            if (str != null) {
                // The action is matched after trimming and lowercasing, so " Upload " and "UPLOAD"
                // both reach UploadFile; a missing or unknown action matches no case and writes no
                // response.
                str = str.Trim().ToLower();
            }
            switch (str) {
                case "upload":
                    this.UploadFile(request, response);
                    break;

                case "info":
                    this.FileInfo(request, response);
                    break;
            }
        }

        /// <summary>
        /// Parses the clock text as a time on today's date and subtracts today's midnight, which
        /// leaves the time of day in seconds; e.g. "00:03:25" gives 205. Text that does not parse
        /// gives 0.
        /// </summary>
        private double GetSeconds(string duration) {
            if (!DateTime.TryParse(duration, out DateTime time)) {
                return 0.0;
            }

            return (TimeSpan.FromTicks(time.Ticks).Subtract(TimeSpan.FromTicks(DateTime.Now.Date.Ticks)).TotalSeconds);
        }

        private double GetVideoOrMusicLength(string fileName) {
            string str = "";
            using (Process process = new Process()) {
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.ErrorDialog = false;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.CreateNoWindow = false;
                // ffmpeg.exe is looked for in the Application folder under the site's base
                // directory.
                process.StartInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + @"Application\ffmpeg.exe";
                // If the file is missing, ffmpeg is never run, str stays unset and the method
                // returns 0.
                if (File.Exists(fileName)) {
                    // With only -i and no output file, ffmpeg prints the stream details to
                    // standard error, which is why that stream is redirected and read.
                    process.StartInfo.Arguments = " -i \"" + fileName + "\"";
                    process.Start();
                    StreamReader standardError = process.StandardError;
                    // Waits up to the given timeout in milliseconds; ReadToEnd then takes the rest
                    // of the error output until the stream closes.
                    process.WaitForExit(0x3e8);
                    string input = standardError.ReadToEnd();
                    if (!string.IsNullOrEmpty(input)) {
                        int index = input.LastIndexOf("Video: ");
                        string str3 = "";
                        if (index != -1) {
                            // Takes a fixed-length window after the last "Video: " marker and
                            // splits it on commas; the third field, with spaces removed, is
                            // expected to start with the frame size.
                            string str4 = input.Substring(index + "Video: ".Length, 0x23);
                            string[] strArray = str4.Split(new char[] { ',' });
                            string str5 = (strArray.Length > 2) ? strArray[2].Replace(" ", "") : "";
                            // Keeps only the leading run of digits and 'x' characters; e.g. a
                            // field "1280x720[SAR" yields "1280x720", and a field that starts with
                            // a letter yields nothing.
                            for (int i = 0; i < str5.Length; i++) {
                                string pattern = @"[0-9x]";
                                bool flag = new Regex(pattern).IsMatch(str5[i].ToString());
                                if (flag) {
                                    str3 = str3 + str5[i].ToString();
                                }
                                else {
                                    break;
                                }
                            }
                        }
                        // Takes the eight characters after "Duration: ", which is the hh:mm:ss
                        // part; e.g. "Duration: 00:03:25.12," gives "00:03:25".
                        str = input.Substring(input.LastIndexOf("Duration: ") + "Duration: ".Length, "00:00:00".Length);
                        // When a video stream has no readable frame size, its duration is forced
                        // to zero, so the method returns 0.
                        if (index != -1 && string.IsNullOrEmpty(str3)) {
                            str = "00:00:00";
                        }
                    }
                    process.Close();
                }
            }
            return this.GetSeconds(str);
        }

        /// <summary>
        /// The path parameter is a virtual path mapped to disk. Second holds the length in whole
        /// seconds, because the cast truncates. Third holds the byte size divided by 1000 with
        /// integer division, so 2,500 bytes reports as 2.
        /// </summary>
        private void FileInfo(HttpRequest request, HttpResponse response) {
            string str = request.Params.Get("path");
            ResponseModel model = new ResponseModel();
            string path = request.MapPath(str);
            if (File.Exists(path)) {
                System.IO.FileInfo info = new System.IO.FileInfo(path);
                model.First = true;
                model.Second = (int)this.GetVideoOrMusicLength(path);
                model.Third = info.Length / 1000L;
            }
            else {
                model.First = false;
            }
            this.ResponseWrite(model, false);
        }

        private void UploadFile(HttpRequest request, HttpResponse response) {
            ResponseModel model = new ResponseModel();
            try {
                Guid guid = Guid.NewGuid();
                // The session user supplies the folder name; if there is none, reading user.Name
                // throws and the catch replies with a failure.
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                // Only the first posted file is handled, and Path.GetFileName drops any
                // client-side directory from its name.
                HttpPostedFile file = request.Files[0];
                string fileName = Path.GetFileName(file.FileName);
                // An oversized file is rejected before any folder is created or any bytes are
                // written; a length equal to the limit is accepted.
                if (file.ContentLength > FileConst.MaxUploadLength) {
                    model.First = false;
                    model.Fourth = "上传文件太大，请重新选择较小的文件！";
                    ResponseWrite(model, false);
                    return;
                }

                // The virtual folder is the resources root, then the user name, then upload;
                // MapPath gives the physical folder, which is created on the user's first upload.
                string str3 = SystemPathConfiguration.GetByName("resources") + "/" + user.Name + "/upload";
                string path = request.MapPath(str3);
                if (!Directory.Exists(path)) {
                    Directory.CreateDirectory(path);
                }
                // The client's file name is kept as it is, so uploading the same name again
                // targets the same path.
                string str5 = fileName;
                string filename = Path.Combine(path, str5);
                string str7 = str3 + "/" + str5;
                file.SaveAs(filename);
                // On success, Second holds the virtual URL, Third the user name and Fifth the
                // media length in seconds.
                if (File.Exists(filename)) {
                    model.First = true;
                    model.Second = str7;
                    model.Third = user.Name;
                    model.Fifth = this.GetVideoOrMusicLength(filename);
                }
                else {
                    model.First = false;
                    model.Fifth = 0;
                }
            }
            catch (Exception exception) {
                // Any failure is logged and its message is returned in Fourth, with a zero length
                // in Fifth.
                nlog.Error(exception);
                model.First = false;
                model.Fourth = exception.Message;
                model.Fifth = 0;
            }
            this.ResponseWrite(model, false);
        }
    }
}
