/*
 * Carries FTP connection details and a target folder; [Serializable] lets the runtime serializer
 * copy all four values.
 */
using System;

namespace RendaDex.Media.Model.DB.WM
{
    [Serializable]
    public partial class FtpServerModel
    {
        public string FtpUserID { get; set; }
        public string FtpPassword { get; set; }
        public string FtpHostIP { get; set; }
        public string TargetDir { get; set; }
       
    }
}
