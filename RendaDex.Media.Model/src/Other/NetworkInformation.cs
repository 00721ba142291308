/*
 * Holds four public string fields, all null after the empty constructor until they are set
 * directly.
 */
namespace RendaDex.Media.Model.Other
{
    public class NetworkInformation
    {
        public string MACAddress;
        public string IPAddress;
        public string IPSubnet;
        public string DefaultIPGateway;

        public NetworkInformation()
        {
        }

    }
}
