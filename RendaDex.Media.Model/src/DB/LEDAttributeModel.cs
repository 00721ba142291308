/*
 * Represents one name/value setting of an LED device, stored as a row that carries an LEDId. The
 * string constants at the top are the setting names used as Name, and the nested Consts classes
 * hold values matching the COMMUNICATEMODE and MODEL settings; LEDModel looks rows up by these
 * names case-insensitively.
 */
namespace RendaDex.Media.Model.DB
{
    //LED设备属性实体类
    public class LEDAttributeModel
    {
        /// <summary>
        /// Every setting value, including width and height, is kept as a string in Value, so
        /// numeric settings must be parsed by the reader.
        /// </summary>
        public const string WIDTH = "width";
        public const string HEIGHT = "height";
        public const string COMMUNICATEMODE = "communicatemode";
        public const string IP = "ip";
        public const string REMOTEPORT = "remoteport";
        public const string LOCALPORT = "localport";
        public const string ADDRESS = "address";
        public const string CHANNELINGNO = "channelingno";
        public const string BAUDRATE = "baudrate";
        public const string MODEL = "model";
        public const string MODELTYPE = "modeltype";
        public const string SPEED = "speed";
        public const string BRIGHT = "bright";
        public const string AUTOPOWER = "autopower";
        public const string SCREENTYPE = "screentype";
        public const string PIXELMODE = "pixelmode";
        public const string DATADA = "datada";
        public const string DATAOE = "dataoe";
        public const string ROWORDER = "roworder";

        private string id;
        private string ledId;
        private string name;
        private string value;
        private string remark;

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public string LEDId
        {
            get { return ledId; }
            set { ledId = value; }
        }

        /// <summary>
        /// Name should be one of the constants above; LEDModel lowercases both sides when
        /// comparing, so WIDTH matches a row named Width, but a null Name makes those lookups
        /// throw.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// The backing field is named value, so both accessors use this.value to tell it apart from
        /// the setter's implicit value parameter.
        /// </summary>
        public string Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        public string Remark
        {
            get { return remark; }
            set { remark = value; }
        }

        /// <summary>
        /// LED属性值定义
        /// </summary>
        public static class Consts
        {
            /// <summary>
            /// 连接方式定义
            /// </summary>
            public static class CommunicateMode
            {
                /// <summary>
                /// 串口
                /// </summary>
                public const string Channeling = "channeling";

                /// <summary>
                /// 网络
                /// </summary>
                public const string Network = "network";
            }

            /// <summary>
            /// LED定义值
            /// </summary>
            public static class Model
            {
                /// <summary>
                /// 室站双色
                /// </summary>
                public const string ShiZhanVS = "shizhan_vs";

                /// <summary>
                /// 室站双色2010
                /// </summary>
                public const string ShiZhanVS2010 = "shizhan_vs2010";

                /// <summary>
                /// 洋榜全彩
                /// </summary>
                public const string YangBang = "yangbang";

                /// <summary>
                /// 利燕全彩
                /// </summary>
                public const string LiYan = "liyan";
            }
        }
    }
}
