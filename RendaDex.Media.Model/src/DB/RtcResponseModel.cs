namespace RendaDex.Media.Model.DB
{
    /// <summary>
    /// Rtc反回消息
    /// </summary>
    public class RtcResponseModel
    {
        //流水号
        private string serialNo;
        /// <summary>
        /// 流水号
        /// </summary>
        public string SerialNo
        {
            get { return serialNo; }
            set { serialNo = value; }
        }

        /**
 * 状态：未知
 */
        public const  int CALL_STATE_UNKNOWN = -1;

        /**
         * 状态：空闲
         */
        public const int CALL_STATE_IDLE = 0;

        /**
         * 状态：呼叫中
         */
        public const int CALL_STATE_CALLING = 1;

        /**
         * 状态：应答中
         */
        public const int CALL_STATE_ANSWERING = 2;

        /**
         * 状态：视频连接中
         */
        public const int CALL_STATE_CONNECTING = 3;
        
        /**
         * 状态：已断开
         */
        public const int CALL_STATE_DISCONNECTING = 4;
        
        /**
         * 状态：转呼中
         */
        public const int CALL_STATE_TRANSFERRING = 5;

      
        //状态
        private int callState;
        /// <summary>
        /// 状态   -1 未知  0 空闲   1 呼叫中   2 应答中  3视频连接中  4 已断开   5 转呼中
        /// </summary>
        public int CallState
        {
            // The setter stores any int, so CallState is not limited to the CALL_STATE_ constants
            // and readers must handle values outside -1 to 5. A new instance starts at 0, which
            // equals CALL_STATE_IDLE, not CALL_STATE_UNKNOWN.
            get { return callState; }
            set { callState = value; }
        }
        
    }
}
