using System;

namespace RendaDex.Media.Model.Other
{
	/// <summary>
	/// RDA &amp; Player model
	/// </summary>
	public class RDAPlayerModel
	{
		/// <summary>
		/// RDAID starts as a fresh GUID, and both schedules are created empty so they are never
		/// null after construction.
		/// </summary>
		public RDAPlayerModel()
		{
			RDAID = System.Guid.NewGuid().ToString("D");
			DeviceID = "";
			AutoOpenTV = false;
			AutoCloseTV = false;
			OpenTVSchedule = new JobScheduleModel();
			CloseTVSchedule = new JobScheduleModel();
		}

		/// <summary>
		/// Deep copy: the schedules are cloned through the JobScheduleModel copy constructor, not
		/// shared, so edits to the copy leave the source untouched.
		/// </summary>
		public RDAPlayerModel(RDAPlayerModel obj)
		{
			RDAID = obj.RDAID;
			DeviceID = obj.DeviceID;
			AutoOpenTV = obj.AutoOpenTV;
			AutoCloseTV = obj.AutoCloseTV;
			OpenTVSchedule = new JobScheduleModel(obj.OpenTVSchedule);
			CloseTVSchedule = new JobScheduleModel(obj.CloseTVSchedule);
		}

		/// <summary>
		/// Related RDA ID.
		/// </summary>
		public string RDAID { get; set; }

		/// <summary>
		/// Related Player device ID.
		/// </summary>
		public string DeviceID { get; set; }

		/// <summary>
		/// Whether enable open TV.
		/// </summary>
		public bool AutoOpenTV { get; set; }

		/// <summary>
		/// Whether enable close TV.
		/// </summary>
		public bool AutoCloseTV { get; set; }

		/// <summary>
		/// Open TV schedule.
		/// </summary>
		public JobScheduleModel OpenTVSchedule { get; set; }

		/// <summary>
		/// Close TV schedule.
		/// </summary>
		public JobScheduleModel CloseTVSchedule { get; set; }
	}
}
