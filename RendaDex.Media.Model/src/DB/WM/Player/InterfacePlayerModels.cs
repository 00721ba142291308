using System;
using System.Collections.Generic;

namespace RendaDex.Media.Model.DB.WM.Player
{
    /// <summary>
    /// The monitors of the terminal's ward.
    /// </summary>
    public class InterfaceMonitors
    {
        public List<WmMonitorModel> monitors { get; set; }
    }

    /// <summary>
    /// The system configuration items of the terminal's ward.
    /// </summary>
    public class InterfaceSystemConfig
    {
        public List<WmDictionaryModel> systemConfig { get; set; }
    }

    /// <summary>
    /// One answer of a questionnaire: the option chosen for a question.
    /// </summary>
    public class AnswerModel
    {
        public string QuestionId { get; set; }
        public string OptionId { get; set; }
    }

    public class InterfaceAnswer2
    {
        public List<AnswerModel> AnswerList { get; set; }
    }

    /// <summary>
    /// A terminal another terminal may call (video intercom).
    /// </summary>
    public class PlayerInfo
    {
        public string DeviceId { get; set; }
        public string Name { get; set; }
        public string WardCode { get; set; }
        public string WardName { get; set; }
        public string Room { get; set; }
        public string Bed { get; set; }
        public string CallNumber { get; set; }
    }

    public class InterfacePlayerInfos
    {
        public List<PlayerInfo> PlayerInfoList { get; set; }
    }

    /// <summary>
    /// A call a terminal reports (one row of rtccalllog).
    /// </summary>
    public class CallServerLog
    {
        public string SerialNo { get; set; }
        public string FromDevice { get; set; }
        public string FromIP { get; set; }
        public string ToDevice { get; set; }
        public int CallType { get; set; }
        public DateTime? CallTime { get; set; }
        public string CallName { get; set; }
        public string ServiceType { get; set; }
        public string DeviceId { get; set; }
        public int State { get; set; }
    }
}
