// The converter stand-in's SOAP client of the web's Services/DBService.asmx: the resource look-up
// and save through which a converted video's row is marked done (State 1), as the converter
// daemon reports it, so that the media library's tree lists it; for a ward-media film's video, the
// FTP server to put it on and the reports of its duration and state.
using System.Web.Services;
using System.Web.Services.Protocols;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.DB.WM;

namespace VideoConverter
{
    [WebServiceBinding(Name = "DBServiceSoap", Namespace = Ns)]
    public class DBService : SoapHttpClientProtocol
    {
        private const string Ns = "http://www.mediaservice.example";

        [SoapDocumentMethod(Ns + "/GetResouce", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public ResourceModel GetResouce(string path)
        {
            return (ResourceModel)Invoke("GetResouce", new object[] { path })[0];
        }

        [SoapDocumentMethod(Ns + "/SaveResource", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public void SaveResource(ResourceModel res)
        {
            Invoke("SaveResource", new object[] { res });
        }

        [SoapDocumentMethod(Ns + "/GetFtpServerInfo", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public FtpServerModel GetFtpServerInfo()
        {
            return (FtpServerModel)Invoke("GetFtpServerInfo", new object[0])[0];
        }

        [SoapDocumentMethod(Ns + "/UpdateWmResourceInfo", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public bool UpdateWmResourceInfo(string RescourceId, string name, string path, long length, string extension, int category, decimal duration)
        {
            return (bool)Invoke("UpdateWmResourceInfo", new object[] { RescourceId, name, path, length, extension, category, duration })[0];
        }

        [SoapDocumentMethod(Ns + "/UpdateWmResourceByStateAndStateCode", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public bool UpdateWmResourceByStateAndStateCode(string state, string stateCode, string FilmRescourceid)
        {
            return (bool)Invoke("UpdateWmResourceByStateAndStateCode", new object[] { state, stateCode, FilmRescourceid })[0];
        }
    }
}
