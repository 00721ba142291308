/*
 * One row of a resource grid: name, type, size, duration, resolution, upload time, storage path
 * and whether it is a user's root folder. modeID is the only derived value, a number parsed from
 * the ID string.
 */
using System;

namespace RendaDex.Media.Model.Web
{
    /// <summary>
    /// 表格资源
    /// </summary>
    public class ExtResouceGridModel
    {
        private string name = string.Empty;
        private string type = string.Empty;
        /// <summary>
        /// Size is a float while Duration and Resolution are strings, so their units and formats
        /// come from the code that fills them.
        /// </summary>
        private float size;
        /// <summary>
        /// Defaults to the construction instant when no upload time is assigned.
        /// </summary>
        private DateTime uploadTime = DateTime.Now;
        private string path = string.Empty;
        private string duration = string.Empty;
        private string resolution = string.Empty;
        private bool userRootFolder;
        public string ID { get; set; }

        /// <summary>
        /// Skips the first two characters of ID and parses the rest as a long: "r_42" gives 42. A
        /// null or empty ID gives 0. An ID one character long throws ArgumentOutOfRangeException
        /// from Substring, and a remainder that is not an integer throws FormatException from
        /// long.Parse.
        /// </summary>
        public long modeID
        {
            get {

                if (string.IsNullOrEmpty(ID))
                {
                    return 0;
                }

                return long.Parse(ID.Substring(2)); }
        }
        /// <summary>
        /// 是否是用户根目录
        /// </summary>
        public bool UserRootFolder
        {
            get
            {
                return userRootFolder;
            }
            set
            {
                userRootFolder = value;
            }
        }

        /// <summary>
        /// 媒体名称
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        /// <summary>
        /// 类型
        /// </summary>
        public string Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        /// <summary>
        /// 大小
        /// </summary>
        public float Size
        {
            get
            {
                return size;
            }
            set
            {
                size = value;
            }
        }

        /// <summary>
        /// 时长
        /// </summary>
        public string Duration
        {
            get
            {
                return duration;
            }
            set
            {
                duration = value;
            }
        }

        /// <summary>
        /// 分辨率
        /// </summary>
        public string Resolution
        {
            get
            {
                return resolution;
            }
            set
            {
                resolution = value;
            }
        }

        /// <summary>
        /// 上传时间
        /// </summary>
        public DateTime UploadTime
        {
            get
            {
                return uploadTime;
            }
            set
            {
                uploadTime = value;
            }
        }

        /// <summary>
        /// 存储路径
        /// </summary>
        public string Path
        {
            get
            {
                return path;
            }
            set
            {
                path = value;
            }
        }
    }
}
