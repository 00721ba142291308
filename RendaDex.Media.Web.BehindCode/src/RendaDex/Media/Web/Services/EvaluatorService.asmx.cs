/*
 * Relays commands from SOAP callers to a terminal found by MAC address, such as logon, logout,
 * pause, reset, evaluation, charge display and recording. Each web method builds a small JSON
 * object whose msgType names the command and passes it to udpMessage. udpMessage uses the shared
 * evaluateWebService field to turn the MAC into an IPv4 address. It sends the JSON as one GB2312
 * datagram to port 6107 and waits up to a second for any reply. Results come back as XML strings
 * with ResultCode 0 on success and 1 on failure. Exceptions in the web methods are returned as
 * plain exception text instead.
 */
using System;
using System.ComponentModel.Design;
using System.Data;
using Evaluate.Service;
using Newtonsoft.Json;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using NORTATRO.HWG.Server.Common;
using RendaDex.Media.Constant;

namespace RendaDex.Media.Web.Services
{
    /// <summary>
    /// EvaluatorService 的摘要说明
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [System.Web.Services.Protocols.SoapDocumentService(RoutingStyle = System.Web.Services.Protocols.SoapServiceRoutingStyle.RequestElement)]
    public class EvaluatorService : System.Web.Services.WebService
    {

        /// <summary>
        /// Lookup helper shared by all methods: Logon reads a player attribute by logon code,
        /// evaluate reads the last evaluation time, and udpMessage resolves the terminal address by
        /// MAC.
        /// </summary>
        EvaluateWebService evaluateWebService = new EvaluateWebService();

        [WebMethod(Description = "登陆评价器接口。")]
        public string Logon(string logonID, string Mac)
        {
            Log.Debug("进入Logon接口，调用参数logonID：" + logonID + "Mac:" + Mac);
            try
            {
                // This lookup is keyed by logonID and its result is only embedded in the message.
                // The MAC is resolved to an address separately inside udpMessage.
                string playerAttribute = evaluateWebService.GetplayerAttributeByCode(logonID);

                string message = JsonConvert.SerializeObject(
                    new
                    {
                        msgType = "logon",
                        msgLogonID = logonID,
                        playerAttribute = playerAttribute
                    });
                return udpMessage(Mac, message);
            }
            catch (Exception ex)
            {
                // Failures here return the raw exception text, not the XML result format, so
                // callers must handle both shapes.
                return ex.ToString();
            }
        }

        [WebMethod(Description = "退出接口。")]
        public string logout(string Mac)
        {
            Log.Debug("logout，调用参数Mac:" + Mac );
            try
            {
                string message = JsonConvert.SerializeObject(
                    new
                    {
                        msgType = "logout"
                    });
                return udpMessage(Mac, message);
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        [WebMethod(Description = "暂停接口。")]
        public string tips(string Mac)
        {
            try
            {
                // Same msgType as reset; the terminal tells them apart only by the flags: here
                // isStop 0, isLight 1 and a title.
                string message = JsonConvert.SerializeObject(
                    new
                    {
                        msgType = "tips",
                        title = "暂停服务",
                        contentMsg = "",
                        isStop = 0,
                        isLight = 1,
                    });
                return udpMessage(Mac, message);
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        [WebMethod(Description = "复位接口。")]
        public string reset(string Mac)
        {
            try
            {
                // Sent with msgType "tips" like the pause command, but with an empty title, isStop
                // 1 and isLight 0.
                string message = JsonConvert.SerializeObject(
                    new
                    {
                        msgType = "tips",
                        title = "",
                        contentMsg = "",
                        isStop = 1,
                        isLight = 0,
                    });
                return udpMessage(Mac, message);
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        [WebMethod(Description = "评价接口。")]
        public string evaluate(string Mac, string PatientName, string SerialNumber, string Phone, string
            Address, string DepartmentName)
        {
            try
            {
                bool evaluateMark = false;
                // The message is built before the three-minute check and is only sent when
                // evaluateMark ends up true.
                string message = JsonConvert.SerializeObject(
                    new
                    {
                        msgType = "evaluate",
                        TitleMessage = "请您对我的服务进行评价",
                        TitleColor = "",
                        MessageColor = "",
                        PatientName = PatientName,
                        SerialNumber = SerialNumber,
                        Phone = Phone,
                        Address = Address,
                        DepartmentName = DepartmentName
                    });


                // No earlier record (null or empty) allows the evaluation. Otherwise the stored
                // time must be parseable by Convert.ToDateTime, or the exception text is returned.
                string evaluateTime = evaluateWebService.GetevaluateSerialNumber(SerialNumber);
                if (!string.IsNullOrEmpty(evaluateTime))
                {
                    DateTime evaluateMarkTime = Convert.ToDateTime(evaluateTime);
                    TimeSpan elapsed = DateTime.Now - evaluateMarkTime;
                    // Strictly more than three minutes must have passed. For a record at 10:00, a
                    // call at 10:02 is refused, a call at exactly 10:03 is refused, and a call at
                    // 10:03:30 is sent.
                    if (elapsed.TotalMinutes > 3)
                    {
                        evaluateMark = true;
                    }
                }
                else
                {
                    evaluateMark = true;
                }
                if (evaluateMark)
                {
                    return udpMessage(Mac, message);
                }
                return "<Result><ResultCode>1</ResultCode><Msg>患者3分钟内有评价记录</Msg></Result>";
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }



        [WebMethod(Description = "收费展示接口。")]
        public string charge(string Mac, string Exhibition, string queueName,string callStatement)
        {
            Log.Debug("进入收费展示接口，调用参数Mac：" + Mac + "Exhibition:" + Exhibition + "queueName" + queueName + "语音播报语句："+callStatement);
            try
            {
                string totalCliamCharges = string.Empty;
                string paidAmount = string.Empty;
                string outstandingBalance = string.Empty; //余额
                string extraCharges = string.Empty;//附加费用
                // Exhibition must hold at least four '|'-separated numbers. Parts 0, 1 and 3 are
                // used and part 2 is ignored. With fewer parts the indexing throws, and the catch
                // below returns the error XML.
                if (Exhibition.Contains("|"))
                {
                    // Worked example: "100|80|0|5" gives total "100.00元", paid "80.00元",
                    // outstanding 80 − 100 = "-20.00元" and extra "5.00元". The numbers are parsed
                    // with the server's current culture.
                    string[] Sums = Exhibition.Split('|');
                    //本次消费总额格式化
                    totalCliamCharges = Convert.ToDouble(Sums[0].ToString()).ToString("0.00") + "元";
                    //已支付
                    paidAmount = Convert.ToDouble(Sums[1].ToString()).ToString("0.00") + "元";
                    //需补缴
                    outstandingBalance = (Convert.ToDouble(Sums[1]) - Convert.ToDouble(Sums[0])).ToString("0.00") + "元";
                    //附加
                    extraCharges = Convert.ToDouble(Sums[3].ToString()).ToString("0.00") + "元";

                    string message = JsonConvert.SerializeObject(new
                    {
                        msgType = "exhibition",

                        totalCliamCharges = totalCliamCharges,
                        paidAmount = paidAmount,
                        outstandingBalance = outstandingBalance,
                        extraCharges = extraCharges,
                        queueName = queueName,
                        callStatement = callStatement,
                    });
                    Log.Debug("发送到安卓Mac：" + Mac);
                    Log.Debug("发送到安卓msge：" + message);
                    return udpMessage(Mac, message);
                }
                // Input without any '|' is rejected here without contacting the terminal.
                return "<Result><ResultCode>1</ResultCode><Msg>" + "参数Exhibition=" + Exhibition + "  的格式不正确" + "</Msg></Result>";

            }
            catch (Exception ex)
            {
                // Any exception, including a parse failure or too few parts, is wrapped into
                // ResultCode 1 XML with the exception text.
                return " <Result><ResultCode>1</ResultCode><Msg>请求失败，错误详情为：" + ex.ToString() + "  的格式不正确" + "</Msg></Result>";
            }
        }

        [WebMethod(Description = "停止录音接口。")]
        public string stopRecording(string Mac)
        {
            try
            {
                string message = JsonConvert.SerializeObject(
                    new
                    {
                        msgType = "stopRecording",
                        Mac = Mac,
                    });
                return udpMessage(Mac, message);
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        [WebMethod(Description = "开始录音接口。")]
        public string soundRecording(string Mac)
        {
            try
            {
                // Server local time as 14 digits (year through second) marks when recording was
                // requested.
                string time = DateTime.Now.ToString("yyyyMMddHHmmss");
                string message = JsonConvert.SerializeObject(
                    new
                    {
                        msgType = "soundRecording",
                        startTime = time,
                        Mac = Mac
                    });
                return udpMessage(Mac, message);
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// Shared sender for every command. It returns ResultCode 0 only after a datagram was sent
        /// and some reply arrived within the receive timeout. Every other outcome yields ResultCode
        /// 1.
        /// </summary>
        public string udpMessage(string Mac,string message)
        {
            // The returned value must be an IPv4 literal. It is parsed below outside the try, so a
            // malformed value throws to the calling web method.
            string playerAttribute =  evaluateWebService.GetplayerAttribute(Mac);
            Log.Debug("发送到安卓IP：" + playerAttribute);
            if (string.IsNullOrEmpty(playerAttribute))
            {
                return "<Result><ResultCode>1</ResultCode><Msg>根据Mac地址未找到对应终端</Msg></Result>";
            }
            // Checked after the address lookup, so an unknown MAC is reported before an empty
            // message.
            if (string.IsNullOrEmpty(message))
            {
                return "<Result><ResultCode>1</ResultCode><Msg>入参账号为空</Msg></Result>";
            }
            int _iRetryCount = 2000;

            // The terminal receives GB2312 bytes, and the reply below is decoded with the same
            // encoding.
            byte[] bufferData = Encoding.GetEncoding("GB2312").GetBytes(message);//转码
            EndPoint remotePoint = null;

            remotePoint = new IPEndPoint(IPAddress.Parse(playerAttribute), 6107);
            try
            {
                using (Socket sender = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                {
                    // Both timeouts are one second. A terminal that never answers makes
                    // ReceiveFrom throw a SocketException after about that long.
                    sender.SendTimeout = 1000;
                    sender.ReceiveTimeout = 1000;
                    sender.SendTo(bufferData, remotePoint);
                    EndPoint remotePoint2 = new IPEndPoint(0, 0); ;
                    byte[] buffer = new byte[1024];

                    // Blocks until any datagram arrives on this socket; the reply is only logged,
                    // never returned to the caller.
                    var reuslt = sender.ReceiveFrom(buffer, ref remotePoint2);

                    string returnstring = Encoding.GetEncoding("GB2312").GetString(buffer);
                    if (string.IsNullOrEmpty(returnstring))
                    {
                        NTrace.LogAppMessage("NYVirtualEvaluation", "send msg success but not reply.");
                    }
                    else
                    {
                        NTrace.LogAppMessage("NYVirtualEvaluation", "send msg success. get reply.");
                    }
                    // Success means only that a reply arrived; its content is not inspected.
                    return "<Result><ResultCode>0</ResultCode><Msg>请求成功</Msg></Result>";
                }
            }
            catch (SocketException pm)
            {
                // After a socket failure such as a receive timeout, the request sleeps one more
                // second, logs, and falls through to the generic failure result below.
                _iRetryCount = _iRetryCount - 1000;
                System.Threading.Thread.Sleep(1000);
                NTrace.LogAppMessage("NYVirtualEvaluation", "send msg fail.(SocketException)");
            }
            catch (ThreadAbortException pme)
            {
                _iRetryCount = _iRetryCount - 1000;
                System.Threading.Thread.Sleep(1000);
                NTrace.LogAppMessage("NYVirtualEvaluation", "send msg fail.(ThreadAbortException)");
            }
            catch (Exception ex)
            {
                _iRetryCount = _iRetryCount - 1000;
                System.Threading.Thread.Sleep(1000);
                NTrace.LogAppMessage("NYVirtualEvaluation", "send msg fail.({0})", ex.Message);
                // Unlike the socket case, other errors return their message inside the XML.
                return "<Result><ResultCode>1</ResultCode><Msg>" + ex.Message + "</Msg></Result>";
            }
            // Reached only from the SocketException and ThreadAbortException handlers.
            return "<Result><ResultCode>1</ResultCode><Msg>请求失败</Msg></Result>";
        }

    }

}
