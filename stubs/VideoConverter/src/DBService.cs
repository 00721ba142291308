// The converter stand-in's SOAP client of the web's Services/DBService.asmx: the resource look-up
// and save through which a converted video's row is marked done (State 1), as the converter
// daemon reports it, so that the media library's tree lists it.
using System.Web.Services;
using System.Web.Services.Protocols;
using RendaDex.Media.Model.DB;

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
    }
}
