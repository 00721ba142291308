/*
 * Holds absolute storage roots, web-relative ward-media paths and the suffixes added to stored
 * file names. It also keeps a settable upload size limit shared across the whole process.
 */
using RendaDex.Media.Service;

namespace RendaDex.Media.Web.BehindCode.Constant
{
    public static class FileConst
    {
        /// <summary>
        /// These roots are absolute paths, while the WARDMEDIA_ values other than
        /// WARDMEDIA_DOCTOR_RESOURCE are web-relative.
        /// </summary>
        public const string RESOURCE_PREFIX = "/opt/resources";
        public const string LED_RESOURCE_PREFIX = "/opt/ledresources";

        /// <summary>
        /// Suffixes are appended to the full stored name, e.g. "a.mp4" with HASH_SUFFIX gives
        /// "a.mp4.hash".
        /// </summary>
        public const string HASH_SUFFIX = ".hash";
        public const string PREVIEW_JPG_SUFFIX = ".preview.jpg";
        public const string PREVIEW_MP4_SUFFIX = ".preview.mp4";
        /// <summary>
        /// Equals PREVIEW_MP4_SUFFIX followed by HASH_SUFFIX, kept as its own literal.
        /// </summary>
        public const string PREVIEW_MP4_HASH_SUFFIX = ".preview.mp4.hash";
        public const string PREVIEW_FLV_SUFFIX = ".preview.flv";

        public const string DOCUMENT_CONVERT_SUFFIX = ".convert";
        public const string FACIAL_IDENTIFY_FILE = "FacialIdentify.json";

        public const string THIRDDATA_PREFIX = "/opt/thirddata";
        public const string TEMP_PREFIX = "/opt/temp";

        /// <summary>
        /// Spelled out as a literal rather than built from RESOURCE_PREFIX, so changing that prefix
        /// does not move this path.
        /// </summary>
        public const string WARDMEDIA_DOCTOR_RESOURCE = "/opt/resources/doctor";
        public const string WARDMEDIA_DOCTOR_PICTURE = "/wardmedia/doctor/picture";
        public const string WARDMEDIA_PICTURE = "/wardmedia/picture";
        public const string WARDMEDIA_VIDEO = "/wardmedia/video";
        public const string WARDMEDIA_IMAGE = "/wardmedia/images";
        public const string WARDMEDIA_TEMPLATEPATH = "/wardmedia/TemplatePath";

        public const string WARDMEDIA_CALL_VIDEO = "/callvideo";

        public const string WARDMEDIA_RICHTEXTIMG_IMG = "/wardmedia/RichTextImg";
        public const string WARDMEDIA_RICHTEXTIMG_VIDEO = "/wardmedia/RichTextVideo";

        #region 文件上传的设置
        /// <summary>
        /// A static auto-property that is 0 until assigned; no code shown here checks uploads
        /// against it.
        /// </summary>
        public static long MaxUploadLength
        {
            get;
            set;
        }   
        #endregion
    }
}
