// Stand-in (see Db.cs): HWG's SOAP client of the media system's MediaService.asmx (its terminals
// and the data pushed to them). Its Url is set by the caller (setting 0100001).
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace WIT120.HWG.Server.CallInterface.WebReference
{
    [XmlRoot(Namespace = MediaService.Ns)]
    public class SecurityHeader : SoapHeader
    {
        public string UserID;
        public string Password;
    }

    [XmlType(Namespace = MediaService.Ns)]
    public class ResponseModel
    {
        public bool First { get; set; }
        public object Second { get; set; }
        public string Third { get; set; }
        public string Fourth { get; set; }
    }

    [WebServiceBinding(Name = "MediaServiceSoap", Namespace = Ns)]
    public class MediaService : SoapHttpClientProtocol
    {
        public const string Ns = "http://mediaservice.example/";

        public SecurityHeader SecurityHeaderValue;

        [SoapHeader("SecurityHeaderValue")]
        [SoapDocumentMethod(Ns + "GetAllPlayers", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetAllPlayers()
        {
            return (string)Invoke("GetAllPlayers", new object[0])[0];
        }

        [SoapHeader("SecurityHeaderValue")]
        [SoapDocumentMethod(Ns + "SendExchangeQueueType", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public ResponseModel SendExchangeQueueType(string deviceId, int viewtype, int subType, int iscall, int callTimes, string data)
        {
            return (ResponseModel)Invoke("SendExchangeQueueType", new object[] { deviceId, viewtype, subType, iscall, callTimes, data })[0];
        }
    }
}
