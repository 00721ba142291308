/*
 * Describes a bookable meeting room for XML serialization: identity, address, capacity, equipment
 * flags, spare text slots and network identifiers. Two lists hang off it, the room's bookings and
 * a set of name/value attributes, and GetAttributeValueByName is the only method, a
 * case-insensitive lookup into the attributes. TmpState and CurrentState carry no XmlElement
 * attribute, unlike State, and none of the three is set from the others here.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace RendaDex.Media.Model.SecondaryDB
{
    [Serializable]
    public class MeetingRoom
    {
        private string m_roomId = "";
        private string m_deptId = "";

        private string m_roomName = "";
        private string m_addr = "";
        private int m_capacity;


        /// <summary>
        /// The equipment flags are ints that all start at 1 for a new room.
        /// </summary>
        private int m_isProjector = 1;
        private int m_isNotebook = 1;
        private int m_isCall = 1;
        private int m_isVideo = 1;

        private int m_state;
        private string m_remark = "";
        /// <summary>
        /// Five spare text slots, each defaulting to empty and serialized under its own element
        /// name.
        /// </summary>
        private string m_bak1 = "";
        private string m_bak2 = "";
        private string m_bak3 = "";
        private string m_bak4 = "";
        private string m_bak5 = "";
        /// <summary>
        /// Network identifiers are kept as plain strings with no format checks.
        /// </summary>
        private string m_ip = "";
        private string m_mac = "";
        private int tmpState;
        private int currentState;
        public int TmpState
        {
            get { return tmpState; }
            set { tmpState = value; }
        }

        public int CurrentState
        {
            get { return currentState; }
            set { currentState = value; }
        }

        /// <summary>
        /// Starts empty and non-null; its Booking entries may point back to this room through
        /// Booking.MeetingRoom.
        /// </summary>
        private List<Booking> bookingLists = new List<Booking>();

        public List<Booking> BookingLists
        {
            get { return bookingLists; }
            set { bookingLists = value; }
        }
        private List<MeetingRoomAttr> meetingRoomAttrs = new List<MeetingRoomAttr>();
        public List<MeetingRoomAttr> MeetingRoomAttrs
        {
            get { return meetingRoomAttrs; }
            set { meetingRoomAttrs = value; }
        }

        /// <summary>
        /// Returns the AttrValue of the first attribute whose AttrName equals name once both are
        /// lowered with the current culture's ToLower, or null when none matches. For example,
        /// "DeviceID" finds an attribute stored as "deviceid" (MeetingRoomAttr.DEVICEID). With
        /// duplicate names the earliest in list order wins. A listed attribute with a null AttrName
        /// throws NullReferenceException, and so does a null name once the list has any entry,
        /// since ToLower runs inside the predicate.
        /// </summary>
        public string GetAttributeValueByName(string name)
        {
            MeetingRoomAttr attr = meetingRoomAttrs.Find(p=>p.AttrName.ToLower() == name.ToLower());
            if (attr != null)
            {
                return attr.AttrValue;
            }
            // Null stands for "no such attribute"; a matched attribute returns its value exactly
            // as stored.
            return null;
        }

        [XmlElement(ElementName = "RoomId")]
        public virtual string RoomId
        {
            get { return m_roomId; }
            set { m_roomId = value; }
        }

        [XmlElement(ElementName = "DeptId")]
        public virtual string DeptId
        {
            get { return m_deptId; }
            set { m_deptId = value; }
        }

        [XmlElement(ElementName = "RoomName")]
        public virtual string RoomName
        {
            get { return m_roomName; }
            set { m_roomName = value; }
        }

        [XmlElement(ElementName = "Capacity")]
        public virtual int Capacity
        {
            get { return m_capacity; }
            set { m_capacity = value; }
        }

        [XmlElement(ElementName = "Addr")]
        public virtual string Addr
        {
            get { return m_addr; }
            set { m_addr = value; }
        }

        [XmlElement(ElementName = "IsProjector")]
        public virtual int IsProjector
        {
            get { return m_isProjector; }
            set { m_isProjector = value; }
        }

        [XmlElement(ElementName = "IsNotebook")]
        public virtual int IsNotebook
        {
            get { return m_isNotebook; }
            set { m_isNotebook = value; }
        }

        [XmlElement(ElementName = "IsCall")]
        public virtual int IsCall
        {
            get { return m_isCall; }
            set { m_isCall = value; }
        }

        [XmlElement(ElementName = "IsVideo")]
        public virtual int IsVideo
        {
            get { return m_isVideo; }
            set { m_isVideo = value; }
        }

        [XmlElement(ElementName = "State")]
        public virtual int State
        {
            get { return m_state; }
            set { m_state = value; }
        }

        [XmlElement(ElementName = "Remark")]
        public virtual string Remark
        {
            get { return m_remark; }
            set { m_remark = value; }
        }

        [XmlElement(ElementName = "Bak1")]
        public virtual string Bak1
        {
            get { return m_bak1; }
            set { m_bak1 = value; }
        }

        [XmlElement(ElementName = "Bak2")]
        public virtual string Bak2
        {
            get { return m_bak2; }
            set { m_bak2 = value; }
        }

        [XmlElement(ElementName = "Bak3")]
        public virtual string Bak3
        {
            get { return m_bak3; }
            set { m_bak3 = value; }
        }

        [XmlElement(ElementName = "Bak4")]
        public virtual string Bak4
        {
            get { return m_bak4; }
            set { m_bak4 = value; }
        }

        [XmlElement(ElementName = "Bak5")]
        public virtual string Bak5
        {
            get { return m_bak5; }
            set { m_bak5 = value; }
        }

        [XmlElement(ElementName = "Ip")]
        public virtual string Ip
        {
            get { return m_ip; }
            set { m_ip = value; }
        }

        [XmlElement(ElementName = "Mac")]
        public virtual string Mac
        {
            get { return m_mac; }
            set { m_mac = value; }
        }
    }
}
