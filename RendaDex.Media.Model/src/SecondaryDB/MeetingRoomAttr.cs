/*
 * One name/value attribute belonging to a meeting room, tied to it by RoomId and found by name
 * through MeetingRoom.GetAttributeValueByName.
 */
using System;
using System.Xml.Serialization;

namespace RendaDex.Media.Model.SecondaryDB
{
    [Serializable]
    public class MeetingRoomAttr
    {

        private string m_attrId = "";
        /// <summary>
        /// Holds the owning room's id as text; nothing here checks that it matches the room whose
        /// list contains this attribute.
        /// </summary>
        private string m_roomId = "";

        private string m_attrName = "";
        private string m_attrValue = "";
        private string m_remark = "";

        /// <summary>
        /// Lower-case attribute name; the lookup lowers both sides, so stored names that differ
        /// from it only in case still match.
        /// </summary>
        public const string DEVICEID = "deviceid";

        [XmlElement(ElementName = "AttrId")]
        public virtual string AttrId
        {
            get { return m_attrId; }
            set { m_attrId = value; }
        }


        [XmlElement(ElementName = "RoomId")]
        public virtual string RoomId
        {
            get { return m_roomId; }
            set { m_roomId = value; }
        }

        [XmlElement(ElementName = "AttrName")]
        public virtual string AttrName
        {
            get { return m_attrName; }
            set { m_attrName = value; }
        }


        [XmlElement(ElementName = "AttrValue")]
        public virtual string AttrValue
        {
            get { return m_attrValue; }
            set { m_attrValue = value; }
        }


        [XmlElement(ElementName = "Remark")]
        public virtual string Remark
        {
            get { return m_remark; }
            set { m_remark = value; }
        }
    }
}
