using System;
using System.Net;

namespace RendaDex.Media.Constant
{
    /// <summary>
    /// Files on the FTP server that the web's Ftp settings name.
    /// </summary>
    public static class FtpHelper
    {
        /// <summary>
        /// Deletes path (e.g. "/wardmedia/video/a.mp4") on host; true when it is gone, also when
        /// it was never there.
        /// </summary>
        public static bool Delete(string path, string host, string user, string password)
        {
            try
            {
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create("ftp://" + host + "/" + path.TrimStart('/'));
                request.Method = WebRequestMethods.Ftp.DeleteFile;
                request.Credentials = new NetworkCredential(user, password);
                using (request.GetResponse()) { }
                return true;
            }
            catch (WebException ex)
            {
                FtpWebResponse response = ex.Response as FtpWebResponse;
                return response != null && response.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable;
            }
        }
    }
}
