/*
 * Holds shared storage path prefixes and file-name suffixes for resources, LED resources,
 * third-party data and temp files, plus a process-wide upload size limit. The suffixes are added
 * to a file name to name its hash, its previews and its converted form.
 */
namespace RendaDex.Media.Web.BehindCode.Constant
{
    public static class FileConst
    {
        /// <summary>
        /// 资源目录(相对于DocumentRoot)
        /// </summary>
        public const string RESOURCE_PREFIX = "/opt/resources";
        public const string LED_RESOURCE_PREFIX = "/opt/ledresources";

        public const string HASH_SUFFIX = ".hash";

        public const string PREVIEW_JPG_SUFFIX = ".preview.jpg";

        public const string PREVIEW_FLV_SUFFIX = ".preview.flv";

        public const string DOCUMENT_CONVERT_SUFFIX = ".convert";

        public const string FACIAL_IDENTIFY_FILE = "FacialIdentify.json";


        /// <summary>
        /// 第三方数据目录
        /// </summary>
        public const string THIRDDATA_PREFIX = "/opt/thirddata";
        public const string PREVIEW_MP4_SUFFIX = ".preview.mp4";
        /// <summary>
        /// Equals PREVIEW_MP4_SUFFIX followed by HASH_SUFFIX, so it names the hash file of an MP4
        /// preview.
        /// </summary>
        public const string PREVIEW_MP4_HASH_SUFFIX = ".preview.mp4.hash";


        /// <summary>
        /// 临时文件
        /// </summary>
        public const string TEMP_PREFIX = "/opt/temp";

        /// <summary>
        /// 最大上传文件大小
        /// </summary>
        private static long _MaxUploadLength = 0;
        /// <summary>
        /// Static, so one value is shared by every request in the process; it stays 0 until some
        /// code assigns it, and the setter stores the value as given.
        /// </summary>
        public static long MaxUploadLength
        {
            get
            {
                return _MaxUploadLength;
            } 
            set
            {
                _MaxUploadLength = value;
            }
        }
    }
}
