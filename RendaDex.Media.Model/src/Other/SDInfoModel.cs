using System;

namespace RendaDex.Media.Model.Other
{
	/// <summary>
	/// S/D context info model to record total capacity and available capacity.
	/// </summary>
	[Serializable]
	public class SDInfoModel
	{
		/// <summary>
		/// Total and Available are 64-bit so capacities above 2 GB fit.
		/// </summary>
		public string DeviceId { get; set; }

		public Int64 Total { get; set; }

		public Int64 Available { get; set; }
	}
}
