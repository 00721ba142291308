/*
 * String constants naming XML elements and attributes for program data, so code that reads or
 * writes that XML uses one spelling. XML names are case-sensitive, and several values differ only
 * in case or do not match their constant names, so match on the constant, not on a guessed
 * literal. Because they are const, the values are compiled into calling assemblies, which must be
 * rebuilt when a value changes.
 */
using System.Xml.Serialization;
namespace RendaDex.Media.Model.ProgramData
{
    public static class XmlConst
    {
        #region const xml attribute.

        /// <summary>
        /// The first eight values, from "element" to "statepanel", are all lowercase; from LINKED
        /// on, the values mix lowercase and camelCase.
        /// </summary>
        public const string ELEMENT = "element";
        public const string ACTION = "action";
        public const string EVENT = "event";
        public const string ITEM = "item";
        public const string CONTAINER = "container";
        public const string THROUGHSCREENREGION = "throughscreenregion";
        public const string THROUGHSCREENWINDOW = "throughscreenwindow";
        public const string STATEPANEL = "statepanel";

        public const string LINKED = "linked";
        public const string URL = "url";
        public const string MAXCALLSHOWCOUNT = "maxCallShowCount";
        public const string BLINKCOUNT = "blinkCount";
        public const string BLINKINTERVAL = "blinkInterval";
        public const string INSERTSTART = "insertStart";
        public const string BLINKCOLOR = "blinkColor";
        public const string SYNTHESIZE = "synthesize";
        public const string LINES = "lines";
        public const string ROWS = "rows";
        public const string TIME = "time";
        public const string ABSOLUTE = "absolute";
        public const string TYPE = "type";
        public const string ID = "id";
        public const string SRC = "src";
        public const string BACKGROUND = "background";
        public const string FORECOLOR = "forecolor";
        public const string BACKCOLOR = "backcolor";
        public const string FLASHCOLOR = "flashcolor";
        public const string TRANSPARENT = "transparent";
        public const string LEN = "len";
        public const string TARGET = "target";
        public const string RETURNTIME = "returntime";
        public const string START = "start";
        public const string FIXED = "fixed";
        public const string LEFT = "left";
        public const string TOP = "top";
        public const string TOPMOST = "topmost";
        public const string WIDTH = "width";
        public const string HEIGHT = "height";
        /// <summary>
        /// The value "waitCountPaddingBottom" does not match the constant name, so searching XML
        /// for "paddingbottom" will not find it.
        /// </summary>
        public const string PADDINGBOTTOM = "waitCountPaddingBottom";
        /// <summary>
        /// HORIZONTALALIGNMENT and VERTICALALIGNMENT map to "horizontalposition" and
        /// "verticalposition", not to alignment words.
        /// </summary>
        public const string HORIZONTALALIGNMENT = "horizontalposition";
        public const string VERTICALALIGNMENT = "verticalposition";
        public const string LAYOUT = "layout";
        public const string ADLISTID = "adListId";
        public const string ADLISTNAME = "adListName";
        public const string ANIMATION = "animation";
        public const string CITYID = "cityId";
        public const string PARAMETER = "parameter";
        public const string UNDERLINE = "underline";
        public const string BOLD = "bold";
        public const string ITALIC = "italic";
        public const string STRIKEOUT = "strikeout";
        public const string CONTENT = "content";
        public const string FONTNAME = "fontName";
        /// <summary>
        /// FONTSIZE is "fontsize", while FONTSIZE_LED and FONTSIZE1 are both "fontSize"; pick the
        /// constant whose case matches the XML being read, because the two spellings are different
        /// names.
        /// </summary>
        public const string FONTSIZE = "fontsize";
        public const string FONTSIZE_LED = "fontSize";
        public const string GALLERY = "gallery";
        public const string STATE = "state";
        public const string TARGETID = "targetId";
        public const string CONTENTID = "contentId";
        public const string HOMEID = "homeId";
        /// <summary>
        /// The constant name is mixed case, but its value is lowercase "census".
        /// </summary>
        public const string Census = "census";
        public const string LOCATION = "location";
        public const string SHOWCOUNT = "showcount";
        public const string POSITION = "position";
        public const string MOVEDIRECTION = "movedirection";
        public const string SPEED = "speed";
        public const string OverNumberShowtime = "overnumbershowtime";
        public const string TIMES = "times";
        public const string THEMESTYLE = "themestyle";
        public const string UPDATE = "update";
        public const string AUTOUPDATE = "autoUpdate";
        public const string UPDATETIME = "updateTime";
        public const string DATASOURCE = "dataSource";
        public const string RID = "rid";
        public const string PAGEINTERVAL = "pageInterval";
        /// <summary>
        /// "refreshInterval", "datarefreshtime" below and "refreshTime" further down are three
        /// distinct names with different casing.
        /// </summary>
        public const string REFRESHINTERVAL = "refreshInterval";
        public const string DATAREFRESHTIME = "datarefreshtime";
        public const string SHOWCOLUMNS = "showColumns";
        public const string SHOWHEADER = "showHeader";
        public const string ISHIDETABLEBORDER = "isHideTableBorder";
        public const string TEXTSIZE = "textSize";
        public const string TEXTCOLOR = "textColor";
        public const string TEXT = "text";
        public const string WAITINGPERSONS = "waitingPersons";
        public const string SERVERTYPEID = "serverTypeID";
        public const string SERVERTYPENAME = "serverTypeName";
        public const string ALIASNAME = "aliasName";
        public const string REFRESHTIME = "refreshTime";
        public const string FONT = "font";
        public const string WFONT = "wFont";
        /// <summary>
        /// Same value as FONTSIZE_LED, so a switch cannot use both constants as case labels; the
        /// compiler rejects the duplicate case.
        /// </summary>
        public const string FONTSIZE1 = "fontSize";
        public const string WFONTSIZE = "wFontSize";
        public const string WTEXTCOLOR = "wTextColor";
        public const string STYLE = "style";
        public const string WSTYLE = "wStyle";
        public const string BUTTONTEXT = "buttonText";
        public const string TAKETICKETINTERVAL = "takeTicketInterval";
        public const string STYLEDATA = "styleData";
        /// <summary>
        /// "identityCardValidation" is camelCase, while the next value, "iccardvalidation", is all
        /// lowercase.
        /// </summary>
        public const string IDENTITYCARDVALIDATION = "identityCardValidation";
        public const string ICCARDVALIDATION = "iccardvalidation";
        /// <summary>
        /// The value is "faceValidation", so the constant name and the value do not line up.
        /// </summary>
        public const string ISFACERECOGNITION = "faceValidation";
        public const string ISPHONE = "isphone";
        public const string ISIDCARD = "isidCard";
        public const string TIMELIMIT = "timeLimit";
        /// <summary>
        /// These are separate from TAKETICKETBEGINTIME and TAKETICKETENDTIME further down, whose
        /// values are all lowercase.
        /// </summary>
        public const string BEGINTIME = "beginTime";
        public const string ENDTIME = "endTime";
        public const string WINDOWNUMBER = "windowNumber";
        public const string FLOOR = "floor";
        public const string PROPERTYDATA = "propertyData";
        public const string WECHARTPORT = "wechartport";
        public const string BORDERWIDTH= "borderWidth";
        public const string BORDERCOLOR = "borderColor";
        public const string CIRCLECOLOR = "circleColor";
        public const string ISADDCIRCLE = "isAddCircle";
        public const string BORDERRADIUS ="borderRadius";
        /// <summary>
        /// The only values here that contain underscores.
        /// </summary>
        public const string BACKGROUND_UP = "background_up";
        public const string BACKGROUND_DOWN = "background_down";
        public const string LIMITNUMBER = "limitNumber";
        public const string LIMITICNUMBER = "limitICNumber";
        public const string TAKETICKETBEGINTIME = "taketicketbegintime";
        public const string TAKETICKETENDTIME = "taketicketendtime";
        public const string FORMAT = "format";
        #endregion
    }
}
