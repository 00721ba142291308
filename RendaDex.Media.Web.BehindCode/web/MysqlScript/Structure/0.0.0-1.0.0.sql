-- Upgrades a database without a structure version (0.0.0) to 1.0.0: the steps of the web's
-- Upgrade.ExecSql (user.expiredTime, table actionlog), then the version row.
ALTER TABLE `user` ADD COLUMN IF NOT EXISTS `expiredTime` datetime;
CREATE TABLE IF NOT EXISTS `actionlog` (
  `Id` varchar(255) NOT NULL,
  `Type` varchar(255) default NULL,
  `Account` varchar(255) default NULL,
  `UserName` varchar(255) default NULL,
  `Ip` varchar(255) default NULL,
  `Actions` varchar(255) default NULL,
  `Time` datetime default NULL,
  `CreateTime` datetime default NULL,
  PRIMARY KEY (`Id`)
) DEFAULT CHARSET=utf8;
CREATE TABLE IF NOT EXISTS `dbupgrade` (
  `Id` int NOT NULL auto_increment,
  `VersionName` varchar(32) NOT NULL,
  `UpgradeTime` datetime default NULL,
  PRIMARY KEY (`Id`)
) DEFAULT CHARSET=utf8;
INSERT INTO `dbupgrade` (`VersionName`, `UpgradeTime`) VALUES ('1.0.0', now());
