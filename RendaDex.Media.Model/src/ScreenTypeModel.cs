namespace RendaDex.Media.Model
{
	public class ScreenTypeModel
	{
		/// <summary>
		/// Allowed values for State.
		/// </summary>
		public const string state_call = "call";
		public const string state_free = "free";
		public const string state_work = "work";
		public const string state_pause = "pause";


		/// <summary>
		/// 状态
		/// </summary>
		public string State { get; set; }

		/// <summary>
		/// 第一排
		/// </summary>
		public string First { get; set; }

		/// <summary>
		/// 第二排
		/// </summary>
		public string Second { get; set; }

		/// <summary>
		/// 字体大小
		/// </summary>
		public int FontSize { get; set; }
	}
}
