/*
 * Player data models, together with small registry-backed records that pass settings and signals
 * between processes. Each record type serializes itself to XML with XmlHelper and stores the text
 * under its own subkey of the current user's registry, keyed by an app or program ID. The two
 * argument classes save themselves first and then build a command-line switch carrying only that
 * ID; the started process finds the switch, reads the record back by ID and keeps it only when the
 * stored ID matches, ignoring case. The file also defines scroll-text settings with conversions to
 * GDI+ font, colour and brush objects, and a set of window message IDs.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Drawing;

using RendaDex.Media.Model.ProgramData;
using RendaDex.Media.Constant;
using Microsoft.Win32;


namespace RendaDex.Media.Model.Other
{
    /// <summary>
    /// 海康国学智能播控中心信息
    /// </summary>
    public class HaiKangModel
    {
        /// <summary>
        /// 学号
        /// </summary>
        public string StudentID { get; set; }
        /// <summary>
        /// 姓名
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 学校名称
        /// </summary>
        public string SchoolName { get; set; }
        /// <summary>
        /// 专业
        /// </summary>
        public string Specialty { get; set; }
        /// <summary>
        /// 图片地址网络路径 有可能添加 http=
        /// </summary>
        public string PhotoURL { get; set; }
        /// <summary>
        /// 事件类型
        /// </summary>
        public string EventType { get; set; }
        /// <summary>
        /// 场次编号
        /// </summary>
        public string SiteNumber { get; set; }
        /// <summary>
        /// 设备Id
        /// </summary>
        public string DeviceId { get; set; }
    }

    /// <summary>
    /// Holds one program's play window and identity, together with the status of each of its child
    /// elements.
    /// </summary>
    public class PlayerStatus
    {
        private DateTime beginTime;
        public DateTime BeginTime
        {
            get { return beginTime; }
            set { beginTime = value; }
        }
        private DateTime endTime;
        public DateTime EndTime
        {
            get { return endTime; }
            set { endTime = value; }
        }
        private string id;
        public string ID
        {
            get { return id; }
            set { id = value; }
        }
        private string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        private List<ElementStatus> programChildNodes = new List<ElementStatus>();
        /// <summary>
        /// Has a getter only: the list exists from construction, and callers add to it rather than
        /// replace it.
        /// </summary>
        public List<ElementStatus> ProgramChildNodes
        {
            get { return programChildNodes; }
        }
    }
    /// <summary>
    /// Status of one program element, with one ElementItemStatus per item of that element.
    /// </summary>
    public class ElementStatus
    {
        public ElementStatus()
        {
            ProgramChildNodeAttrs = new List<ElementItemStatus>();
        }
        public string ID { get; set; }
        public string Typename { get; set; }
        public List<ElementItemStatus> ProgramChildNodeAttrs { get; set; }
        /// <summary>
        /// Copies the element's "id" and "type" attributes, and each item's "id" and "url", from
        /// the ElementData indexers.
        /// </summary>
        public static ElementStatus Create_web(RendaDex.Media.Model.ProgramData.ElementData data)
        {
            ElementStatus model = new ElementStatus();
            model.ID = data["id"];
            model.Typename = data["type"];
            //id="1" type="image-player" managefile="5nktawzqsgvq9h18_t18j.jpg"
            foreach (ItemData item in data.Items)
            {
                var idata = new ElementItemStatus();
                idata.ID = item["id"]; ;
                idata.Src = item["url"];
                // Every item starts out as waiting; changing it to playing or invalid is left to
                // the caller.
                idata.Status = ProgramChildNodeAttrStatus.WAITING;
                model.ProgramChildNodeAttrs.Add(idata);
            }
            return model;
        }
    }
    public class ElementItemStatus
    {
        public ElementItemStatus()
        {
        }

        public string ID { get; set; }

        public string Src { get; set; }

        public string Status { get; set; }
    }
    /// <summary>
    /// String values used for ElementItemStatus.Status.
    /// </summary>
    public class ProgramChildNodeAttrStatus
    {
        public const string PLAYING = "PLAYING";
        public const string WAITING = "WAITING";
        public const string INVALID = "INVALID";
    }
    /// <summary>
    /// 视频位置
    /// 在本地播放前，记录位置到当前用户注册表下的/Software/PlayerCfg/ProgramVideoPosition
    /// </summary>
    public class ProgramVideoPosition
    {
        /// <summary>
        /// Each program's saved positions live under this current-user subkey, named by ProgramID.
        /// </summary>
        public const string subKey = @"software\playercfg\programvideoposition\";
        /// <summary>
        /// Starts with an empty ID and an empty list, so IsCached is false until both are filled.
        /// </summary>
        public ProgramVideoPosition()
            : this("", new List<VideoPosition>())
        { 
        }
        public ProgramVideoPosition(string pid, List<VideoPosition> vps)
        {
            ProgramID = pid;
            VideoPositions = vps;
        }
        public string ProgramID { get; set; }
        /// <summary>
        /// True only when there is a ProgramID and at least one saved video position.
        /// </summary>
        public bool IsCached { get { return !string.IsNullOrEmpty(ProgramID) && VideoPositions.Count > 0; } }
        public static Register GetRegister() { return new Register(subKey, RegDomain.CurrentUser); }

        public List<VideoPosition> VideoPositions { get; set; }

        public void Save()
        {
            Save(this);
        }
        public void Delete()
        {
            Delete(ProgramID);
        }
        /// <summary>
        /// Does nothing for a null object or an empty ProgramID; otherwise it writes the whole
        /// object as XML under the ProgramID.
        /// </summary>
        public static void Save(ProgramVideoPosition obj)
        {
            if (obj == null) return;
            if (string.IsNullOrEmpty(obj.ProgramID)) return;

            var s = XmlHelper.GetOuterXml(obj);
            Register reg = null;
            if (reg == null)
            {
                reg = GetRegister();
            }
            reg.RegeditKey = obj.ProgramID;
            reg.WriteRegeditKey(obj.ProgramID, s, RegValueKind.String);


        }
        /// <summary>
        /// Removes the stored record for that program ID; an empty ID is ignored.
        /// </summary>
        public static void Delete(string pID)
        {
            if (string.IsNullOrEmpty(pID)) return;

            Register reg = null;
            if (reg == null)
            {
                reg = GetRegister();
            }
            reg.RegeditKey = pID;
            reg.DeleteRegeditKey();
        }
        /// <summary>
        /// Returns null when the ID is empty, when nothing is stored, or when the XML does not
        /// parse.
        /// </summary>
        public static ProgramVideoPosition TryGetProgramVideoPosition(string pID)
        {
            if (string.IsNullOrEmpty(pID))
            {
                return null;
            }

            Register reg = null;
            if (reg == null)
            {
                reg = GetRegister();
            }
            reg.RegeditKey = pID;

            var o = reg.ReadRegeditKey();
            if (o == null)
            {
                return null;
            }

            var obj = RendaDex.Media.Constant.XmlHelper.FromOuterXml<ProgramVideoPosition>(o.ToString());
            if (obj == null)
            {
                return null;
            }
            // Accepts the record only if its stored ProgramID equals the requested one, ignoring
            // case: "ABC" matches "abc".
            if (obj.ProgramID.ToLower() == pID.ToLower())
            {
                return obj;
            }
            return null;
        }
    }
    public class VideoPosition
    {
        public VideoPosition() : this("", 0, 0) { }
        /// <summary>
        /// Converts both spans to seconds; for example, a position of 1:30 is stored as 90.
        /// </summary>
        public VideoPosition(string itemID, TimeSpan pos, TimeSpan duration)
        {
            ItemID = itemID;
            Position = pos.TotalSeconds;
            Duration = duration.TotalSeconds;
        }
        public VideoPosition(string itemID, double pos, double duration)
        {
            ItemID = itemID;
            Position = pos;
            Duration = duration;
        }
        /// <summary>
        /// MediaElement 对象的 Source 属性。
        /// </summary>
        public string ItemID { get; set; }
        /// <summary>
        /// Stored in seconds as a double, and tPosition turns it back into a TimeSpan.
        /// </summary>
        public double Position { get; set; }
        public TimeSpan tPosition { get { return TimeSpan.FromSeconds(Position); } }
        public double Duration { get; set; }
        public TimeSpan tDuration { get { return TimeSpan.FromSeconds(Duration); } }
        /// <summary>
        /// A video counts as cached only with a non-zero position and a positive duration; position
        /// 90 with duration 0 is not cached.
        /// </summary>
        public bool IsCached { get { return Position != 0 && Duration > 0; } }

        /// <summary>
        /// Empty ID with position and duration both 0, so its IsCached is false.
        /// </summary>
        public static VideoPosition Empty = new VideoPosition("", 0, 0);
    }

    /// <summary>
    /// 视频播放器启动参数
    /// </summary>
    public class VideoPlayerArgs
    {
        /// <summary>
        /// Startup arguments are stored under this subkey, one value per Appid.
        /// </summary>
        public const string subKey = @"software\playercfg\videostartmsg\";
        /// <summary>
        /// Defaults: a fresh GUID as Appid, volume 100, not muted, no file, balance 0, no
        /// continuous play, and a 400x400 window at (0,0).
        /// </summary>
        public VideoPlayerArgs() : this(Guid.NewGuid().ToString(), 100, false, "", 0, false, 0, 0, 400, 400) { }
        public VideoPlayerArgs(string appid, int volume, bool mute, string videoFile, int balance, bool isPlaycontinue,
            int left, int top, int width, int height) :
            this(appid, volume, mute, videoFile, balance, isPlaycontinue, left, top, width, height, new VideoPlayerMode(), false, false)
        {
        }
        /// <summary>
        /// The full constructor also prepares the Register that TryDeleteInFile uses.
        /// </summary>
        public VideoPlayerArgs(string appid, int volume, bool mute, string videoFile, int balance, bool isPlaycontinue,
            int left, int top, int width, int height, VideoPlayerMode mode, bool isDebug, bool isVideoMenu)
        {
            Appid = appid;
            Volume = volume;
            Mute = mute;
            VideoFile = videoFile;
            Balance = balance;
            IsPlayContinue = isPlaycontinue;
            Left = left;
            Top = top;
            Width = width;
            Height = height;
            PlayMode = mode;
            this.IsDebug = isDebug;
            this.IsVideoMenu = isVideoMenu;
            register = GetRegister();
        }

        public string Appid { get; set; }
        public int Volume { get; set; }
        public bool Mute { get; set; }
        public string VideoFile { get; set; }
        public int Balance { get; set; }
        public bool IsPlayContinue { get; set; }
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public VideoPlayerMode PlayMode { get; set; }//播放模式  matrix
        public bool IsDebug { get; set; }
        /// <summary>
        /// 是否开启视频下按钮 ...
        /// </summary>
        public bool IsVideoMenu { get; set; }
        /// <summary>
        /// Re-created on demand in TryDeleteInFile, because an object built by deserialization may
        /// not have one.
        /// </summary>
        private Register register;
        public static Register GetRegister() { return new Register(subKey, RegDomain.CurrentUser); }
        /// <summary>
        /// Saves to the registry and then returns the switch, so the launched player can find its
        /// arguments.
        /// </summary>
        public string toBuildCmdArgs()
        {
            return toBuildCmdArgs(this);
        }
        /// <summary>
        /// Returns the same switch without writing, so it only works if the same Appid was saved
        /// earlier.
        /// </summary>
        public string toBuildCmdArgsWithoutSave()
        {
            return GetGuildCmdArgsWithoutSave(this);
        }


        /// <summary>
        /// Removes this Appid's stored arguments; any failure is logged under "Player" and not
        /// thrown.
        /// </summary>
        public void TryDeleteInFile()
        {
            try
            {
                if (register == null)
                {
                    register = GetRegister();
                }
                register.RegeditKey = this.Appid;
                register.DeleteRegeditKey();
            }
            catch (Exception ex)
            {
                NTrace.LogAppError("Player", ex);
            }
        }

        /// <summary>
        /// The order matters: the record must be written before the switch is handed to a new
        /// process that reads it at startup.
        /// </summary>
        public static string toBuildCmdArgs(VideoPlayerArgs args)
        {
            SaveArgsPath(args);
            return string.Format(" -videoplayerargs={0}", args.Appid);
        }
        public static string GetGuildCmdArgsWithoutSave(VideoPlayerArgs args)
        {
            return string.Format(" -videoplayerargs={0}", args.Appid);
        }
        /// <summary>
        /// Scans the arguments for a switch starting with "-videoplayerargs" in any case and takes
        /// the first one it finds; with no arguments it returns null.
        /// </summary>
        public static VideoPlayerArgs tryGetVideoPlayerArgs(string[] args)
        {
            if (args.Length == 0) return null;
            foreach (string item in args)
            {
                if (item.ToLower().StartsWith("-videoplayerargs"))
                {
                    string[] subitem = item.Split('=');
                    // Only a switch that splits into exactly two parts counts:
                    // "-videoplayerargs=1234" gives the ID "1234", while "-videoplayerargs" or a
                    // value containing '=' is skipped.
                    if (subitem.Length == 2)
                    {
                        string id = subitem[1];
                        return TryGetVideoPlayerArgs(id);
                    }
                }
            }
            return null;
        }
        public static void SaveArgsPath(VideoPlayerArgs args)
        {
            var s = XmlHelper.GetOuterXml(args);
            var reg = GetRegister();
            reg.RegeditKey = args.Appid;
            reg.WriteRegeditKey(args.Appid, s, RegValueKind.String);
        }
        /// <summary>
        /// Reads the value stored for the Appid and deserializes it, returning null if it is
        /// missing or cannot be parsed.
        /// </summary>
        public static VideoPlayerArgs TryGetVideoPlayerArgs(string appID)
        {
            var reg = GetRegister();
            reg.RegeditKey = appID;
            var o = reg.ReadRegeditKey();
            if (o == null)
            {
                return null;
            }
            var obj = RendaDex.Media.Constant.XmlHelper.FromOuterXml<VideoPlayerArgs>(o.ToString());
            if (obj == null)
            {
                return null;
            }
            // Keeps the record only when its stored Appid matches the requested one, ignoring
            // case.
            if (obj.Appid.ToLower() == appID.ToLower())
            {
                return obj;
            }
            return null;
        }
    }

    /// <summary>
    /// A registry signal, keyed by AppID, marking that the video player with that AppID has closed.
    /// </summary>
    public class VideoClosedMsg
    {
        public const string subKey = @"software\playercfg\videoclosedmsg\";

        private Register register;
        public static Register GetRegister() { return new Register(subKey, RegDomain.CurrentUser); }

        public string AppID { get; set; }

        /// <summary>
        /// The empty AppID means tryWriteMSG writes nothing until an ID is set.
        /// </summary>
        public VideoClosedMsg()
        {
            this.AppID = "";
            register = GetRegister();
        }
        public VideoClosedMsg(string appid)
        {
            this.AppID = appid;
            register = GetRegister();
        }
        /// <summary>
        /// Writes this object as XML under the AppID value name; an empty AppID writes nothing.
        /// </summary>
        public void tryWriteMSG()
        {
            if (string.IsNullOrEmpty(AppID))
            {
                return;
            }
            var s = XmlHelper.GetOuterXml(this);
            if (register == null)
            {
                register = GetRegister();
            }
            register.WriteRegeditKey(AppID, s, RegValueKind.String);
        }

        /// <summary>
        /// Returns null for an empty ID, a missing or unparsable value, or a stored AppID that
        /// differs apart from case.
        /// </summary>
        public static VideoClosedMsg tryGetMSG(string appID)
        {
            if (string.IsNullOrEmpty(appID)) return null;
            Register reg = GetRegister();
            reg.RegeditKey = appID;
            var o = reg.ReadRegeditKey();
            if (o == null)
            {
                return null;
            }
            var obj = RendaDex.Media.Constant.XmlHelper.FromOuterXml<VideoClosedMsg>(o.ToString());
            if (obj == null)
            {
                return null;
            }
            if (obj.AppID.ToLower() == appID.ToLower())
            {
                return obj;
            }
            return null;
        }
        /// <summary>
        /// Removes the signal for the given ID; an empty ID is ignored.
        /// </summary>
        public static void tryClearMSG(string appID)
        {
            if (string.IsNullOrEmpty(appID)) return;
            Register reg = GetRegister();
            reg.RegeditKey = appID;
            reg.DeleteRegeditKey();
        }
        /// <summary>
        /// Same as the static clear, for this object's own AppID.
        /// </summary>
        public void tryClearMSG()
        {
            if (string.IsNullOrEmpty(this.AppID)) return;
            if (register == null)
            {
                register = GetRegister();
            }
            register.RegeditKey = AppID;
            register.DeleteRegeditKey();
        }
    }

    /// <summary>
    /// 视频播放器 下下按钮信息
    /// 记录id 和 按钮的坐标，方便读取注册表
    /// </summary>
    public class VideoUnderButtonMsg
    {
        public const string subKey = @"software\playercfg\videounderbuttonmsg\";

        private Register register;
        public static Register GetRegister() { return new Register(subKey, RegDomain.CurrentUser); }

        public int X { get; set; }
        public int Y { get; set; }
        public string AppID { get; set; }
        /// <summary>
        /// True unless both X and Y are 0, so (0,5) counts as a click while (0,0) does not.
        /// </summary>
        public bool HasClick { get { return P != System.Drawing.Point.Empty; } }
        /// <summary>
        /// Built fresh from X and Y on each read, so setting X or Y changes P.
        /// </summary>
        public System.Drawing.Point P { get { return new System.Drawing.Point(X, Y); } }

        public VideoUnderButtonMsg()
        {
            this.AppID = "";
        }
        public VideoUnderButtonMsg(string appid, int x, int y)
        {
            this.AppID = appid;
            this.X = x;
            this.Y = y;
        }
        /// <summary>
        /// Deletes any old entry for the AppID before writing the new XML, so the stored
        /// coordinates are always the latest.
        /// </summary>
        public void tryWriteMSG()
        {
            if (string.IsNullOrEmpty(AppID))
            {
                return;
            }
            var s = XmlHelper.GetOuterXml(this);
            if (register == null)
            {
                register = GetRegister();
            }
            register.RegeditKey = AppID;
            register.DeleteRegeditKey();
            register.WriteRegeditKey(AppID, s, RegValueKind.String);
        }
        public static VideoUnderButtonMsg tryGetMSG(string appID)
        {
            if (string.IsNullOrEmpty(appID)) return null;
            Register reg = GetRegister();
            reg.RegeditKey = appID;
            var o = reg.ReadRegeditKey();
            if (o == null)
            {
                return null;
            }
            var obj = RendaDex.Media.Constant.XmlHelper.FromOuterXml<VideoUnderButtonMsg>(o.ToString());
            if (obj == null)
            {
                return null;
            }
            if (obj.AppID.ToLower() == appID.ToLower())
            {
                return obj;
            }
            return null;
        }

        /// <summary>
        /// Reads each value under the subkey directly through the current-user hive and keeps only
        /// those that deserialize; with no subkey it returns an empty list.
        /// </summary>
        public static List<VideoUnderButtonMsg> tryGetMSGs()
        {
            List<VideoUnderButtonMsg> result = new List<VideoUnderButtonMsg>();
            // Any exception ends the scan quietly, and the entries already collected are still
            // returned.
            try
            {
                using (RegistryKey localKey = Registry.CurrentUser)
                {
                    RegistryKey key = localKey.OpenSubKey(subKey, true);
                    if (key == null) return result;
                    foreach (var item in key.GetValueNames())
                    {
                        var o = key.GetValue(item);
                        if (o != null)
                        {
                            var obj = RendaDex.Media.Constant.XmlHelper.FromOuterXml<VideoUnderButtonMsg>(o.ToString());
                            if (obj != null)
                            {
                                result.Add(obj);
                            }
                        }
                    }
                    key.Close();
                    key.Dispose();
                }
            }
            catch
            {
                ;
            }
            return result;
        }

        /// <summary>
        /// Deletes one entry by ID; errors are swallowed and an empty ID is ignored.
        /// </summary>
        public static void tryClearMSG(string appID)
        {
            if (string.IsNullOrEmpty(appID)) return;
            try
            {
                Register reg = GetRegister();
                reg.RegeditKey = appID;
                reg.DeleteRegeditKey();
            }
            catch
            {
                ;
            }
        }
        /// <summary>
        /// Clears every readable entry by deleting under each one's AppID; unlike the single
        /// clears, a failure here is not caught.
        /// </summary>
        public static void tryClearMSGs()
        {
            var itms = tryGetMSGs();
            foreach (var item in itms)
            {
                Register reg = GetRegister();
                reg.RegeditKey = item.AppID;
                reg.DeleteRegeditKey();
            }
        }
        /// <summary>
        /// Deletes the "&lt;AppID&gt;.vbm" file in the assembly folder and then the registry entry;
        /// errors are swallowed.
        /// </summary>
        public void tryClearMSG()
        {
            if (string.IsNullOrEmpty(this.AppID)) return;
            try
            {
                string bufferFilePath = System.IO.Path.Combine(FileHelper.AssemblyFolder, string.Format("{0}.vbm", AppID));
                FileHelper.DeleteFile(bufferFilePath);

                tryClearMSG(AppID);
            }
            catch
            {
                ;
            }
        }
    }

    /// <summary>
    /// Scroll-text settings, passed to the scrolling-text process in the same save-then-switch way
    /// as VideoPlayerArgs.
    /// </summary>
    public class ScrollTextArgs
    {
        public const string subKey = @"software\playercfg\scrolltextmsg\";
        public string toBuildCmdArgs()
        {
            return toBuildCmdArgs(this);
        }

        private Register register;
        public static Register GetRegister() { return new Register(subKey, RegDomain.CurrentUser); }

        public void TryDeleteInFile()
        {
            try
            {
                if (register == null)
                {
                    register = GetRegister();
                }
                register.RegeditKey = this.AppID;
                register.DeleteRegeditKey();
            }
            catch (Exception ex)
            {
                NTrace.LogAppError("Player", ex);
            }
        }

        /// <summary>
        /// Saves the record first, then returns " -scrolltextargs=&lt;AppID&gt;" for the launch
        /// command.
        /// </summary>
        public static string toBuildCmdArgs(ScrollTextArgs args)
        {
            SaveArgsPath(args);
            return string.Format(" -scrolltextargs={0}", args.AppID);
        }
        /// <summary>
        /// Takes the first switch starting with "-scrolltextargs" in any case that splits on '='
        /// into exactly two parts, and loads that ID's record.
        /// </summary>
        public static ScrollTextArgs tryGetScrollTextArgs(string[] args)
        {
            if (args.Length == 0) return null;
            foreach (string item in args)
            {
                if (item.ToLower().StartsWith("-scrolltextargs"))
                {
                    string[] subitem = item.Split('=');
                    if (subitem.Length == 2)
                    {
                        string id = subitem[1];
                        return TryGetScrollTextArgs(id);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Stores the whole object as XML under the AppID value name.
        /// </summary>
        public static void SaveArgsPath(ScrollTextArgs args)
        {
            var s = XmlHelper.GetOuterXml(args);
            var reg = GetRegister();
            reg.RegeditKey = args.AppID;
            reg.WriteRegeditKey(args.AppID, s, RegValueKind.String);
        }
        /// <summary>
        /// Returns null when nothing is stored or the XML does not parse, and also when the stored
        /// AppID differs apart from case.
        /// </summary>
        public static ScrollTextArgs TryGetScrollTextArgs(string appID)
        {
            var reg = GetRegister();
            reg.RegeditKey = appID;
            var o = reg.ReadRegeditKey();
            if (o == null)
            {
                return null;
            }
            var obj = RendaDex.Media.Constant.XmlHelper.FromOuterXml<ScrollTextArgs>(o.ToString());
            if (obj == null)
            {
                return null;
            }
            if (obj.AppID.ToLower() == appID.ToLower())
            {
                return obj;
            }
            return null;
        }

        /// <summary>
        /// Times defaults to 1 in both short constructors, just as the full constructor sets it
        /// from its argument.
        /// </summary>
        public ScrollTextArgs()
        {
            Times = 1;
        }
        public ScrollTextArgs(string appID)
        {
            AppID = appID;
            Times = 1;
        }
        /// <summary>
        /// 新版播放器滚动文字启动参数
        /// </summary>
        /// <param name="appID"></param>
        /// <param name="left"></param>
        /// <param name="top"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="text"></param>
        /// <param name="fontName"></param>
        /// <param name="fontSize"></param>
        /// <param name="isBold"></param>
        /// <param name="isUnder"></param>
        /// <param name="isStrike"></param>
        /// <param name="isItalic"></param>
        /// <param name="speed"></param>
        /// <param name="scrollDistance"></param>
        /// <param name="scrollDirection"></param>
        /// <param name="foregroundBrush"></param>
        /// <param name="backgroundBrush"></param>
        /// <param name="autoStart"></param>
        /// <param name="isTran"></param>
        /// <param name="needExists"></param>
        /// <param name="times"></param>
        public ScrollTextArgs(string appID, int left, int top, int width, int height,
            string text, string fontName, float fontSize, bool isBold, bool isUnder, bool isStrike, bool isItalic,
            int speed, int scrollDistance, int scrollDirection, int foregroundBrush, int backgroundBrush, bool autoStart, bool isTran,
            bool needExists, int times)
        {
            // The width and height arguments are stored as W and H, and the direction and colours
            // are stored as plain ints.
            AppID = appID;
            Left = left;
            Top = top;
            W = width;
            H = height;

            Text = text;
            FontName = fontName;
            FontSize = fontSize;
            IsBlod = isBold;
            IsUner = isUnder;
            IsStrike = isStrike;
            IsItalic = isItalic;

            Speed = speed;
            ScrollDistance = scrollDistance;
            iScrollDirection = scrollDirection;
            iForeColor = foregroundBrush;
            iBkColor = backgroundBrush;
            AutoStart = autoStart;
            IsTran = isTran;

            Times = times;

        }
        public string AppID { get; set; }
        public bool AutoStart { get; set; }
        public string FontName { get; set; }
        public float FontSize { get; set; }
        public bool IsBlod { get; set; }
        public bool IsUner { get; set; }
        public bool IsStrike { get; set; }
        public bool IsItalic { get; set; }
        /// <summary>
        /// ORs together the flags whose boolean is set; for example, IsBlod and IsItalic give Bold
        /// | Italic, and none set gives Regular.
        /// </summary>
        public FontStyle FontStyle
        {
            get
            {
                FontStyle fs = FontStyle.Regular;
                if (this.IsBlod)
                {
                    fs |= FontStyle.Bold;
                }
                if (IsUner)
                {
                    fs |= FontStyle.Underline;
                }
                if (IsStrike)
                {
                    fs |= FontStyle.Strikeout;
                }
                if (IsItalic)
                {
                    fs |= FontStyle.Italic;
                }
                return fs;
            }
        }
        /// <summary>
        /// Each read creates a new Font in pixel units, which the caller owns and must dispose.
        /// </summary>
        public Font Font { get { return new Font(FontName, FontSize, FontStyle, GraphicsUnit.Pixel); } }
        public int iForeColor { get; set; }
        public Color ForeColor
        {
            get
            {
                int i = this.iForeColor;
                // Reads the int as 0xRRGGBB with full alpha: 0xFF8040 gives red 255, green 128 and
                // blue 64; bits above 23 are ignored.
                return Color.FromArgb((byte)(i >> 16), (byte)((i & 0xff00) >> 8), (byte)i);
            }
        }
        public int iBkColor { get; set; }
        /// <summary>
        /// Decodes the background colour from its int in the same 0xRRGGBB way.
        /// </summary>
        public Color BkColor { get { int i = this.iBkColor; return Color.FromArgb((byte)(i >> 16), (byte)((i & 0xff00) >> 8), (byte)i); } }
        /// <summary>
        /// Each read creates a new SolidBrush, which the caller must dispose.
        /// </summary>
        public System.Drawing.Brush ForeBrush { get { return new SolidBrush(ForeColor); } }
        public System.Drawing.Brush BkBrush { get { return new SolidBrush(BkColor); } }

        public int H { get; set; }
        public int Left { get; set; }
        public ScrollDirection ScrollDirection
        {
            // Casts the stored int without checking it, so a number outside the enum's named
            // values passes through as is.
            get { return (ScrollDirection)this.iScrollDirection; }
        }
        public int iScrollDirection { get; set; }
        public int ScrollDistance { get; set; }
        public int Speed { get; set; }
        public string Text { get; set; }
        public int Top { get; set; }
        public int W { get; set; }
        public bool IsTran { get; set; }
        public int Times { get; set; }
    }
    public class Application_Message
    {
        /// <summary>
        /// Each message ID below is this base plus an offset from 0 to 5, so the six IDs are
        /// consecutive and changing the base shifts all of them.
        /// </summary>
        public const int wm_ny_Base = 0x8899;//30720往上开始算。
        /// <summary>
        /// 准备播放窗口。
        /// </summary>
        public const int ny_Prepare = wm_ny_Base + 0;
        /// <summary>
        /// 开始播放。
        /// </summary>
        public const int ny_Play = wm_ny_Base + 1;
        /// <summary>
        /// 暂停。
        /// </summary>
        public const int ny_Pause = wm_ny_Base + 2;
        /// <summary>
        /// 停止播放
        /// </summary>
        public const int ny_Stop = wm_ny_Base + 3;
        /// <summary>
        /// 安全关闭播放窗口。
        /// </summary>
        public const int ny_SafeClose = wm_ny_Base + 4;
        /// <summary>
        /// 单个资源状态变化事件。
        /// </summary>
        public const int ny_SrcStatus = wm_ny_Base + 5;
    }
}
