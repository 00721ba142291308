/*
 * Holds the schema changes for an upgrade. ExecSql hands a fixed list of SQL statements, in list
 * order, to UpgradeService.ExecSql.
 */
using System;
using System.Xml.XPath;
using RendaDex.Media.Service;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Serialization;

using RendaDex.Media.Web.BehindCode.Utility;

namespace RendaDex.Media.Web.BehindCode.Utility
{
    /// <summary>
    /// 此类用于版本升级，执行sql，或者处理remoting
    /// </summary>
    public class Upgrade
    {
        /// <summary>
        ///执行的sql语句
        /// </summary>
        public static void ExecSql()
        {
            // The statements stay in this order. The first adds an expiredTime datetime column to
            // the user table. The second creates the actionlog table as MyISAM with utf8, using Id
            // as its primary key.
            string[] sqls = new string[]
            { 
                "alter table user add column expiredTime datetime",
                @"CREATE TABLE `actionlog` (
                  `Id` varchar(255) NOT NULL,
                  `Type` varchar(255) default NULL,
                  `Account` varchar(255) default NULL,
                  `UserName` varchar(255) default NULL,
                  `Ip` varchar(255) default NULL,
                  `Actions` varchar(255) default NULL,
                  `Time` datetime default NULL,
                  `CreateTime` datetime default NULL,
                  PRIMARY KEY  (`Id`)
                ) ENGINE=MyISAM DEFAULT CHARSET=utf8;"
            };
            UpgradeService service = new UpgradeService();
            service.ExecSql(sqls);
        }
    }
}
