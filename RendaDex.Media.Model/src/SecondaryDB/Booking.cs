/*
 * Holds one meeting-room booking as a serializable record: who booked it, for which room and time
 * window, contact and notification settings, and free-text descriptions. Almost every member is a
 * field-backed property, and the XmlElement attributes fix each XML element name whatever the
 * property is called. The only computed member is MeetingState, which compares the stored start
 * and end times with the clock at the moment it is read. A booking can also carry its MeetingRoom
 * object and a list of Attendance entries, and MeetingRoom.BookingLists holds Booking objects, so
 * a booking and its room can reference each other.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace RendaDex.Media.Model.SecondaryDB
{
    [Serializable]
    public class Booking
    {
        private string m_bookingId = "";
        private string m_roomId = "";

        /// <summary>
        /// Has no XmlElement attribute, unlike RoomId, and nothing here keeps this object's RoomId
        /// equal to m_roomId.
        /// </summary>
        private MeetingRoom m_meetingRoom;

        /// <summary>
        /// Both times default to the construction instant, so a fresh booking has a zero-length
        /// window and MeetingState labels it only by where the clock stands relative to that
        /// instant.
        /// </summary>
        private DateTime m_startTime = DateTime.Now;
        private DateTime m_endTime = DateTime.Now;

        private string m_username = "";
        private string m_org = "";
        private string m_organization = "";
        private string m_department = "";
        private string m_phone = "";
        private string m_email = "";
        /// <summary>
        /// Starts as null rather than an empty string like the other text fields, and is stored
        /// apart from MeetingRoom.RoomName.
        /// </summary>
        private string roomName;
        /// <summary>
        /// These settings are ints, not bools; a new booking starts with both set to 1 and a notice
        /// value of 60.
        /// </summary>
        private int m_isReceiveSms = 1;
        private int m_isReceiveEmail = 1;
        private int m_noticeBeforeMinutes = 60;
        /// <summary>
        /// A plain number stored on its own; it is not derived from the Attendances list, and
        /// nothing here keeps the two in agreement.
        /// </summary>
        private int m_attendance = 0;
        private string m_introduction = "";
        private string m_requirement = "";

        private string m_applicant = "";
        private string m_auditor = "";

        /// <summary>
        /// State and CurrentState are two independent integers; only State gets an XML element
        /// name, and no code here copies one into the other.
        /// </summary>
        private int m_state;
        private string m_remark = "";
        private string m_timeDescription = "";
        private string m_attendanceDescription = "";
        private string m_addressDescription = "";
        private int currentState;

        /// <summary>
        /// Starts as an empty list so callers can add entries at once; the setter accepts any list,
        /// including null.
        /// </summary>
        private List<RendaDex.Media.Model.SecondaryDB.Attendance> attendances = new List<RendaDex.Media.Model.SecondaryDB.Attendance>();
    
        public MeetingRoom MeetingRoom
        {
            get { return m_meetingRoom; }
            set { m_meetingRoom = value; }
        }

        public string RoomName
        {
            get { return roomName; }
            set { roomName = value; }
        }


        public int CurrentState
        {
            get { return currentState; }
            set { currentState = value; }
        }

        [XmlElement(ElementName = "Applicant")]
        public string Applicant
        {
            get { return m_applicant; }
            set { m_applicant = value; }
        }

        [XmlElement(ElementName = "Auditor")]
        public string Auditor
        {
            get { return m_auditor; }
            set { m_auditor = value; }
        }

        /// <summary>
        /// From here the stored properties are virtual so subclasses can override them, while
        /// Applicant, Auditor and the three description properties are not.
        /// </summary>
        [XmlElement(ElementName = "BookingId")]
        public virtual string BookingId
        {
            get { return m_bookingId; }
            set { m_bookingId = value; }
        }

        [XmlElement(ElementName = "RoomId")]
        public virtual string RoomId
        {
            get { return m_roomId; }
            set { m_roomId = value; }
        }

        [XmlElement(ElementName = "StartTime")]
        public virtual DateTime StartTime
        {
            get { return m_startTime; }
            set { m_startTime = value; }
        }

        [XmlElement(ElementName = "EndTime")]
        public virtual DateTime EndTime
        {
            get { return m_endTime; }
            set { m_endTime = value; }
        }

        [XmlElement(ElementName = "Username")]
        public virtual string Username
        {
            get { return m_username; }
            set { m_username = value; }
        }

        [XmlElement(ElementName = "Org")]
        public virtual string Org
        {
            get { return m_org; }
            set { m_org = value; }
        }

        [XmlElement(ElementName = "Organization")]
        public virtual string Organization
        {
            get { return m_organization; }
            set { m_organization = value; }
        }

        [XmlElement(ElementName = "Department")]
        public virtual string Department
        {
            get { return m_department; }
            set { m_department = value; }
        }

        [XmlElement(ElementName = "Phone")]
        public virtual string Phone
        {
            get { return m_phone; }
            set { m_phone = value; }
        }

        [XmlElement(ElementName = "Email")]
        public virtual string Email
        {
            get { return m_email; }
            set { m_email = value; }
        }

        [XmlElement(ElementName = "IsReceiveSms")]
        public virtual int IsReceiveSms
        {
            get { return m_isReceiveSms; }
            set { m_isReceiveSms = value; }
        }

        [XmlElement(ElementName = "IsReceiveEmail")]
        public virtual int IsReceiveEmail
        {
            get { return m_isReceiveEmail; }
            set { m_isReceiveEmail = value; }
        }

        [XmlElement(ElementName = "NoticeBeforeMinutes")]
        public virtual int NoticeBeforeMinutes
        {
            get { return m_noticeBeforeMinutes; }
            set { m_noticeBeforeMinutes = value; }
        }

        [XmlElement(ElementName = "Attendance")]
        public virtual int Attendance
        {
            get { return m_attendance; }
            set { m_attendance = value; }
        }

        [XmlElement(ElementName = "Introduction")]
        public virtual string Introduction
        {
            get { return m_introduction; }
            set { m_introduction = value; }
        }

        [XmlElement(ElementName = "Requirement")]
        public virtual string Requirement
        {
            get { return m_requirement; }
            set { m_requirement = value; }
        }

        [XmlElement(ElementName = "Remark")]
        public virtual string Remark
        {
            get { return m_remark; }
            set { m_remark = value; }
        }

        [XmlElement(ElementName = "State")]
        public virtual int State
        {
            get { return m_state; }
            set { m_state = value; }
        }

        [XmlElement(ElementName = "TimeDescription")]
        public string TimeDescription
        {
            get { return m_timeDescription; }
            set { m_timeDescription = value; }
        }

        [XmlElement(ElementName = "AttendanceDescription")]
        public string AttendanceDescription
        {
            get { return m_attendanceDescription; }
            set { m_attendanceDescription = value; }
        }

        [XmlElement(ElementName = "AddressDescription")]
        public string AddressDescription
        {
            get { return m_addressDescription; }
            set { m_addressDescription = value; }
        }

        public List<RendaDex.Media.Model.SecondaryDB.Attendance> Attendances
        {
            get { return attendances; }
            set { attendances = value; }
        }

        /// <summary>
        /// Read-only and recomputed on every access from DateTime.Now, so the same booking reports
        /// different labels as time passes; having no setter, XmlSerializer does not write it.
        /// </summary>
        public string MeetingState
        {
            get
            {
                string value = "";
                // DateTime subtraction compares ticks only, so the stored times are measured
                // against the local clock whatever Kind they carry.
                DateTime now = DateTime.Now;
                // Before the start gives the not-started label: with start 10:00, end 11:00 and
                // now 09:30, the difference is -1800 seconds.
                if ((now - m_startTime).TotalSeconds < 0)
                {
                    value = "未开始";
                }
                else if ((now - m_startTime).TotalSeconds >= 0 && (now - m_endTime).TotalSeconds <= 0)
                {
                    value = "进行中";
                }
                else if ((now - m_endTime).TotalSeconds > 0)
                {
                    value = "已结束";
                }
                return value;
            }
        }
    }
}
