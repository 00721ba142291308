// The stand-in terminal's SOAP client of the web's Services/DBService.asmx: Register, through
// which a player enters the table player when it starts.
using System.Web.Services;
using System.Web.Services.Protocols;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.Stubs.Terminal
{
    [WebServiceBinding(Name = "DBServiceSoap", Namespace = Ns)]
    public class DBService : SoapHttpClientProtocol
    {
        private const string Ns = "http://www.mediaservice.example";

        [SoapDocumentMethod(Ns + "/Register", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public bool Register(PlayerModel player)
        {
            return (bool)Invoke("Register", new object[] { player })[0];
        }
    }
}
