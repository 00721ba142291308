/*
 * Holds the parts of a database connection as separate strings: server address, port, user,
 * password and database name.
 */
namespace RendaDex.Media.Model.BLL
{
    public class ConnectionStringModel
    {
        public string Ip { get; set; }
        public string Port { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public string Database { get; set; }
    }
}
