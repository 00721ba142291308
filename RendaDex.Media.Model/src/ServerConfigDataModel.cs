namespace RendaDex.Media.Model
{
	/// <summary>
	/// 设备信息序列化模型
	/// </summary>
	public class ServerConfigDataModel
	{
		/// <summary>
		/// 服务器编号
		/// </summary>
		public int ServerID { get; set; }

		/// <summary>
		/// 串口号
		/// </summary>
		public int SerialPort { get; set; }

		/// <summary>
		/// 频道
		/// </summary>
		public int Channel { get; set; }

		/// <summary>
		/// 间隔
		/// </summary>
		public int CallInterval { get; set; }
	}
}
