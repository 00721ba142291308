/*
 * Describes one attendee of a booking, tied to it by BookingId, with contact details and whether
 * SMS and email are received. It is marked Serializable and each property carries XmlElement with
 * its own name, so XmlSerializer writes elements named exactly as the properties. Properties are
 * virtual and pass values to and from the backing fields unchanged.
 */
using System;
using System.Xml.Serialization;

namespace RendaDex.Media.Model.SecondaryDB
{
	/// <summary>
	/// 出席人员
	/// </summary>
	[Serializable]
	public class Attendance
	{
		/// <summary>
		/// Strings start empty rather than null, so a fresh instance serializes with empty elements
		/// instead of omitting them.
		/// </summary>
		private string m_attendanceId = "";
		private string m_bookingId = "";
		private string m_username = "";
		private string m_phone = "";
		private string m_email = "";
		/// <summary>
		/// Both receive flags are ints starting at 1; nothing here limits them to 0 or 1.
		/// </summary>
		private int m_isReceiveSms = 1;
		private int m_isReceiveEmail = 1;
		private string m_remark = "";

		/// <summary>
		/// ID
		/// </summary>
		[XmlElement(ElementName = "AttendanceId")]
		public virtual string AttendanceId
		{
			get { return m_attendanceId; }
			set { m_attendanceId = value; }
		}

		/// <summary>
		/// 预约主题id
		/// </summary>
		[XmlElement(ElementName = "BookingId")]
		public virtual string BookingId
		{
			get { return m_bookingId; }
			set { m_bookingId = value; }
		}

		/// <summary>
		/// 姓名
		/// </summary>
		[XmlElement(ElementName = "Username")]
		public virtual string Username
		{
			get { return m_username; }
			set { m_username = value; }
		}

		/// <summary>
		/// 手机号码
		/// </summary>
		[XmlElement(ElementName = "Phone")]
		public virtual string Phone
		{
			get { return m_phone; }
			set { m_phone = value; }
		}

		/// <summary>
		/// 邮件
		/// </summary>
		[XmlElement(ElementName = "Email")]
		public virtual string Email
		{
			get { return m_email; }
			set { m_email = value; }
		}

		/// <summary>
		/// 是否接受短信
		/// </summary>
		[XmlElement(ElementName = "IsReceiveSms")]
		public virtual int IsReceiveSms
		{
			get { return m_isReceiveSms; }
			set { m_isReceiveSms = value; }
		}

		/// <summary>
		/// 是否接受邮件
		/// </summary>
		[XmlElement(ElementName = "IsReceiveEmail")]
		public virtual int IsReceiveEmail
		{
			get { return m_isReceiveEmail; }
			set { m_isReceiveEmail = value; }
		}

		/// <summary>
		/// 备注
		/// </summary>
		[XmlElement(ElementName = "Remark")]
		public virtual string Remark
		{
			get { return m_remark; }
			set { m_remark = value; }
		}
	}
}
