/*
 * Describes one monitor record: its id, the code and name of the ward it belongs to, a monitor
 * name, an address and an order number.
 */
namespace RendaDex.Media.Model.DB.WM
{
    public class WmAvcMonitorModel
    {
        private string id;

        /// <summary>
        /// Ward code and name are stored independently; setting one never updates the other.
        /// </summary>
        private string wardCode;

        private string wardName;

        private string monitorName;

        private string address;

        /// <summary>
        /// Held as a string, so sorting by it is textual unless parsed: "10" sorts before "9".
        /// </summary>
        private string orderNo;

    
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public string WardCode
        {
            get { return wardCode; }
            set { wardCode = value; }
        }

        public string WardName
        {
            get { return wardName; }
            set { wardName = value; }
        }

        public string MonitorName
        {
            get { return monitorName; }
            set { monitorName = value; }
        }

        public string Address
        {
            get { return address; }
            set { address = value; }
        }

        public string OrderNo
        {
            get { return orderNo; }
            set { orderNo = value; }
        }

    }
}
