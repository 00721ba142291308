namespace RendaDex.Media.Model.Other
{
	/// <summary>
	/// Job schedule model.
	/// </summary>
	public class JobScheduleModel
	{
		public JobScheduleModel()
		{
			// Everything starts off: no weekday is selected and the schedule is disabled until
			// set.
			Time1 = 0;
			Time2 = 0;
			W1 = false;
			W2 = false;
			W3 = false;
			W4 = false;
			W5 = false;
			W6 = false;
			W7 = false;
			Enabled = false;
		}

		/// <summary>
		/// Copies every field, so changing the copy never touches the source schedule; obj must not
		/// be null.
		/// </summary>
		public JobScheduleModel(JobScheduleModel obj)
		{
			Time1 = obj.Time1;
			Time2 = obj.Time2;
			W1 = obj.W1;
			W2 = obj.W2;
			W3 = obj.W3;
			W4 = obj.W4;
			W5 = obj.W5;
			W6 = obj.W6;
			W7 = obj.W7;
			Enabled = obj.Enabled;
		}

		/// <summary>
		/// 开始时间
		/// </summary>
		public int Time1 { get; set; }

		/// <summary>
		/// 结束时间
		/// </summary>
		public int Time2 { get; set; }

		/// <summary>
		/// 周一
		/// </summary>
		public bool W1 { get; set; }

		/// <summary>
		/// 周二
		/// </summary>
		public bool W2 { get; set; }

		/// <summary>
		/// 周三
		/// </summary>
		public bool W3 { get; set; }

		/// <summary>
		/// 周四
		/// </summary>
		public bool W4 { get; set; }

		/// <summary>
		/// 周五
		/// </summary>
		public bool W5 { get; set; }

		/// <summary>
		/// 周六
		/// </summary>
		public bool W6 { get; set; }

		/// <summary>
		/// 周日
		/// </summary>
		public bool W7 { get; set; }

		/// <summary>
		/// 是否允许
		/// </summary>
		public bool Enabled { get; set; }
	}
}
