using System;

namespace RendaDex.Media.Model.Other
{
	/// <summary>
	/// RDA模型
	/// </summary>
	public class RDAModel
	{
		public RDAModel()
		{
			// ID is a new GUID in the hyphenated "D" format, so each instance gets a distinct ID
			// unless the caller overwrites it.
			ID = System.Guid.NewGuid().ToString("D");
			Name = "";
			OpenTV = "";
			CloseTV = "";
			ChangeTV = "";
			// Time is stored as a local-time string to the minute, so two edits within one minute
			// give the same value.
			ModifyTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm");
			ModifyBy = "";
			// Baud rate is kept as text and defaults to "115200".
			BaudRate = "115200";
		}

		/// <summary>
		/// 波特率
		/// </summary>
		public string BaudRate { get; set; }

		/// <summary>
		/// RDA unique ID.
		/// </summary>
		public string ID { get; set; }

		/// <summary>
		/// RDA name.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Open TV command.
		/// </summary>
		public string OpenTV { get; set; }

		/// <summary>
		/// Close TV command.
		/// </summary>
		public string CloseTV { get; set; }

		/// <summary>
		/// Change TV channel command.
		/// </summary>
		public string ChangeTV { get; set; }

		/// <summary>
		/// Modify time.
		/// </summary>
		public string ModifyTime { get; set; }

		/// <summary>
		/// Modify by whom.
		/// </summary>
		public string ModifyBy { get; set; }
	}
}
