// Stand-in for the evaluation service (Evaluate.Service), an outside product: the three look-ups
// the web's EvaluatorService.asmx makes, on the project's MariaDB database (the web's
// appSetting ConnectionString): the players' attributes and the queue engine's tables.
using System;
using System.Configuration;
using MySql.Data.MySqlClient;

namespace Evaluate.Service
{
    public class EvaluateWebService
    {
        private static string Scalar(string sql, string value)
        {
            using (var conn = new MySqlConnection(ConfigurationManager.AppSettings["ConnectionString"]))
            using (var cmd = new MySqlCommand(sql, conn))
            {
                conn.Open();
                cmd.Parameters.AddWithValue("@value", value);
                object o = cmd.ExecuteScalar();
                return o == null || o == DBNull.Value ? null : (o is DateTime ? ((DateTime)o).ToString("yyyy-MM-dd HH:mm:ss") : o.ToString());
            }
        }

        /// <summary>The IP address (player attribute ip) of the pad whose attribute mac is mac; null if none.</summary>
        public string GetplayerAttribute(string mac)
        {
            return Scalar("select ip.`Value` from `playerattribute` m join `playerattribute` ip on ip.`PlayerId` = m.`PlayerId` and ip.`Name` = 'ip'"
                + " where m.`Name` = 'mac' and m.`Value` = @value limit 1", mac);
        }

        /// <summary>The name of the staff whose account is code, for the pad to show at logon; null if none.</summary>
        public string GetplayerAttributeByCode(string code)
        {
            return Scalar("select `UserName` from `queueuser` where `Account` = @value limit 1", code);
        }

        /// <summary>When the ticket (serial number) was last rated, "yyyy-MM-dd HH:mm:ss"; null if never.</summary>
        public string GetevaluateSerialNumber(string serialNumber)
        {
            return Scalar("select max(`EvaluationTime`) from `queuerecordhis` where `Queue` = @value", serialNumber);
        }
    }
}
