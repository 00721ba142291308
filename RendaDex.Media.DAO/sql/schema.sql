-- Schema of the media publishing database (MySQL / MariaDB). One table per model, named after it,
-- columns named after its properties. Safe to load again: every table is created only if missing.

CREATE TABLE IF NOT EXISTS `user` (
  `Id` varchar(64) NOT NULL,
  `Account` varchar(255) NOT NULL,
  `Password` varchar(255) default NULL,
  `Code` varchar(255) default NULL,
  `Name` varchar(255) default NULL,
  `State` varchar(16) default '1',
  `CreateTime` datetime default NULL,
  `ModifyTime` datetime default NULL,
  `CreateUserId` varchar(64) default NULL,
  `ModifyUserId` varchar(64) default NULL,
  `Bak0` varchar(255) default NULL,
  `Bak1` varchar(255) default NULL,
  `Bak2` varchar(255) default NULL,
  `Bak3` varchar(255) default NULL,
  `Bak4` varchar(255) default NULL,
  `Bak5` varchar(255) default NULL,
  `Bak6` varchar(255) default NULL,
  `Bak7` varchar(255) default NULL,
  `Bak8` varchar(255) default NULL,
  `Bak9` varchar(255) default NULL,
  `Remark` varchar(1024) default NULL,
  `GroupId` varchar(64) default NULL,
  `expiredTime` datetime default NULL,
  PRIMARY KEY (`Id`),
  UNIQUE KEY `Account` (`Account`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `group` (
  `Id` varchar(64) NOT NULL,
  `Name` varchar(255) default NULL,
  `Code` varchar(255) default NULL,
  `Desc` varchar(1024) default NULL,
  `ParentId` varchar(64) default NULL,
  `Remark` varchar(1024) default NULL,
  PRIMARY KEY (`Id`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `role` (
  `Id` varchar(64) NOT NULL,
  `Name` varchar(255) default NULL,
  `State` varchar(16) default '1',
  PRIMARY KEY (`Id`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `groupuserref` (
  `Id` varchar(64) NOT NULL,
  `UserId` varchar(64) NOT NULL,
  `GroupId` varchar(64) NOT NULL,
  PRIMARY KEY (`Id`),
  KEY `UserId` (`UserId`),
  KEY `GroupId` (`GroupId`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `userroleref` (
  `Id` varchar(64) NOT NULL,
  `UserId` varchar(64) NOT NULL,
  `RoleId` varchar(64) NOT NULL,
  PRIMARY KEY (`Id`),
  KEY `UserId` (`UserId`),
  KEY `RoleId` (`RoleId`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `rolepermissionref` (
  `Id` varchar(64) NOT NULL,
  `RoleId` varchar(64) NOT NULL,
  `PermissionId` varchar(255) NOT NULL,
  PRIMARY KEY (`Id`),
  KEY `RoleId` (`RoleId`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `userwechat` (
  `Id` varchar(64) NOT NULL,
  `UserId` varchar(64) NOT NULL,
  PRIMARY KEY (`Id`),
  KEY `UserId` (`UserId`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `userattr` (
  `Id` varchar(64) NOT NULL,
  `UserId` varchar(64) NOT NULL,
  `Name` varchar(255) NOT NULL,
  `Value` text,
  PRIMARY KEY (`Id`),
  KEY `UserId` (`UserId`,`Name`)
) DEFAULT CHARSET=utf8;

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

CREATE TABLE IF NOT EXISTS `sysconfig` (
  `TagKey` varchar(255) NOT NULL,
  `Value` text,
  `Name` varchar(255) default NULL,
  `State` varchar(64) default NULL,
  `Remark` text,
  `CreateTime` datetime default NULL,
  `ModifyTime` datetime default NULL,
  `CreateUserId` varchar(64) default NULL,
  `ModifyUserId` varchar(64) default NULL,
  PRIMARY KEY (`TagKey`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `message` (
  `MessageId` varchar(64) NOT NULL,
  `SourceId` varchar(64) default NULL,
  `TargetId` varchar(255) default NULL,
  `Category` int NOT NULL default 0,
  `Type` int NOT NULL default 0,
  `Data` longblob,
  `DataLength` int NOT NULL default 0,
  `CreateTime` datetime default NULL,
  `ExpiredTime` datetime default NULL,
  `Priority` int NOT NULL default 0,
  `State` int NOT NULL default 0,
  PRIMARY KEY (`MessageId`),
  KEY `TargetId` (`TargetId`,`Category`,`Type`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `wmdictionary` (
  `Id` varchar(64) NOT NULL,
  `parentCode` varchar(255) default NULL,
  `dicCode` varchar(255) NOT NULL,
  `dicValue` varchar(1024) default NULL,
  PRIMARY KEY (`Id`),
  UNIQUE KEY `parentCode` (`parentCode`,`dicCode`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `player` (
  `Id` varchar(64) NOT NULL,
  `Name` varchar(255) default NULL,
  `DeviceId` varchar(255) NOT NULL,
  `CreateTime` datetime default NULL,
  `RefreshTime` datetime default NULL,
  `State` int unsigned NOT NULL default 0,
  `Variation` int NOT NULL default 0,
  `Platform` varchar(255) default NULL,
  `bk1` varchar(1024) default NULL,
  PRIMARY KEY (`Id`),
  UNIQUE KEY `DeviceId` (`DeviceId`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `playerattribute` (
  `Id` varchar(64) NOT NULL,
  `PlayerId` varchar(64) NOT NULL,
  `Name` varchar(255) NOT NULL,
  `Value` text,
  `Remark` varchar(1024) default NULL,
  PRIMARY KEY (`Id`),
  KEY `PlayerId` (`PlayerId`,`Name`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `groupplayerref` (
  `Id` varchar(64) NOT NULL,
  `PlayerId` varchar(64) NOT NULL,
  `GroupId` varchar(64) NOT NULL,
  PRIMARY KEY (`Id`),
  KEY `PlayerId` (`PlayerId`),
  KEY `GroupId` (`GroupId`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `playerupdatetask` (
  `Id` varchar(64) NOT NULL,
  `Mac` varchar(255) default NULL,
  `PackageName` varchar(1024) default NULL,
  `CreateTime` datetime default NULL,
  `FinishTime` datetime default NULL,
  `State` int NOT NULL default 0,
  `Remark` varchar(1024) default NULL,
  `Bak0` varchar(255) default NULL,
  `Bak1` varchar(255) default NULL,
  `Bak2` varchar(255) default NULL,
  PRIMARY KEY (`Id`),
  KEY `Mac` (`Mac`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `cacheserver` (
  `dbID` bigint NOT NULL,
  `Name` varchar(255) default NULL,
  `Ip` varchar(64) default NULL,
  `Port` int NOT NULL default 0,
  `LastModifiedUser` varchar(255) default NULL,
  `LastModifiedTime` datetime default NULL,
  PRIMARY KEY (`dbID`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `cacheserver_resource` (
  `csID` bigint NOT NULL,
  `rsID` bigint NOT NULL,
  `Status` int NOT NULL default 0,
  PRIMARY KEY (`csID`,`rsID`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `programsend` (
  `Id` varchar(64) NOT NULL,
  `ProgramId` varchar(64) default NULL,
  `Name` varchar(255) default NULL,
  `Len` int NOT NULL default 0,
  `Priority` int NOT NULL default 1,
  `BeginTime` datetime default NULL,
  `EndTime` datetime default NULL,
  `Order` int NOT NULL default 0,
  `DeviceId` varchar(255) default NULL,
  `Type` varchar(64) default NULL,
  `SendState` varchar(64) default NULL,
  `CheckState` varchar(64) default NULL,
  `SendUserId` varchar(64) default NULL,
  `CheckUserId` varchar(64) default NULL,
  `UncheckUserId` varchar(64) default NULL,
  `CancelUserId` varchar(64) default NULL,
  `SendTime` datetime default NULL,
  `CheckTime` datetime default NULL,
  `UncheckTime` datetime default NULL,
  `CancelTime` datetime default NULL,
  `Data` text,
  `Batch` varchar(255) default NULL,
  `ResetTimes` varchar(64) default NULL,
  PRIMARY KEY (`Id`),
  KEY `DeviceId` (`DeviceId`),
  KEY `Batch` (`Batch`)
) DEFAULT CHARSET=utf8;

-- The programs ever sent (ProgramSendDAO.AddS); no model of its own.
CREATE TABLE IF NOT EXISTS `programsendlog` (
  `ProgramId` varchar(64) NOT NULL,
  PRIMARY KEY (`ProgramId`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `playerpassword` (
  `DeviceID` varchar(255) NOT NULL,
  `LastPassword` varchar(64) default NULL,
  `LastTime` datetime default NULL,
  `Password` varchar(64) default NULL,
  `CreateTime` datetime default NULL,
  `Enable` int NOT NULL default 0,
  PRIMARY KEY (`DeviceID`)
) DEFAULT CHARSET=utf8;

-- Player logs: the template of the month tables log + yyyyMM that LogsDAO makes like it; its
-- columns are those the log uploads fill (item holds LogModel's Url, itemtype its Type).
CREATE TABLE IF NOT EXISTS `log` (
  `logdate` datetime NOT NULL,
  `category` varchar(64) default NULL,
  `itemtype` varchar(255) default NULL,
  `programID` varchar(64) default NULL,
  `item` text,
  `len` bigint default NULL,
  `deviceID` varchar(255) NOT NULL,
  KEY `deviceID` (`deviceID`,`logdate`)
) DEFAULT CHARSET=utf8;

-- Debug and error lines of the players (no model: read back as text).
CREATE TABLE IF NOT EXISTS `debug` (
  `debugdate` datetime NOT NULL,
  `item` varchar(255) default NULL,
  `content` text,
  `deviceID` varchar(255) NOT NULL,
  KEY `deviceID` (`deviceID`,`debugdate`)
) DEFAULT CHARSET=utf8;

-- Face-recognition logs: the template of the month tables facelog + yyyyMM (FaceLogDAO).
CREATE TABLE IF NOT EXISTS `facelog` (
  `Id` varchar(64) NOT NULL,
  `DeviceId` varchar(255) NOT NULL,
  `LogDate` datetime NOT NULL,
  `Category` varchar(64) default NULL,
  `ProgramId` varchar(64) default NULL,
  `ItemType` varchar(255) default NULL,
  `Item` varchar(1000) default NULL,
  `Gender` int NOT NULL default 0,
  `AgeString` varchar(64) default NULL,
  `BatchNo` varchar(64) default NULL,
  `Bk` varchar(255) default NULL,
  `Bk1` varchar(255) default NULL,
  `Bk2` varchar(255) default NULL,
  PRIMARY KEY (`Id`),
  KEY `DeviceId` (`DeviceId`,`LogDate`)
) DEFAULT CHARSET=utf8;

-- Programs (ProgramModel; LockPassword holds ProgramService's encrypted lock) and their Xml.
CREATE TABLE IF NOT EXISTS `program` (
  `Id` varchar(64) NOT NULL,
  `Name` varchar(255) default NULL,
  `State` varchar(16) default 'n',
  `Bak0` varchar(255) default NULL,
  `Bak1` varchar(255) default NULL,
  `Bak2` varchar(255) default NULL,
  `Bak3` varchar(255) default NULL,
  `Bak4` varchar(255) default NULL,
  `Bak5` varchar(255) default NULL,
  `Bak6` varchar(255) default NULL,
  `Bak7` varchar(255) default NULL,
  `Bak8` varchar(255) default NULL,
  `Bak9` varchar(255) default NULL,
  `Remark` varchar(1000) default NULL,
  `CreateTime` datetime default NULL,
  `ModifyTime` datetime default NULL,
  `CreateUserId` varchar(64) default NULL,
  `ModifyUserId` varchar(64) default NULL,
  `CategoryId` varchar(64) default NULL,
  `Json` longtext,
  `LockPassword` varchar(255) default NULL,
  PRIMARY KEY (`Id`),
  KEY `Name` (`Name`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `programcontent` (
  `ProgramId` varchar(64) NOT NULL,
  `Xml` longtext,
  PRIMARY KEY (`ProgramId`)
) DEFAULT CHARSET=utf8;

-- Program templates: the program's columns; their Xml.
CREATE TABLE IF NOT EXISTS `programtemplate` LIKE `program`;

CREATE TABLE IF NOT EXISTS `programtemplatecontent` (
  `TemplateId` varchar(64) NOT NULL,
  `Xml` longtext,
  PRIMARY KEY (`TemplateId`)
) DEFAULT CHARSET=utf8;

-- Program lines (ProgramLineModel): a program's date range, week days and devices.
CREATE TABLE IF NOT EXISTS `programline` (
  `ID` varchar(64) NOT NULL,
  `ProgramId` varchar(64) default NULL,
  `ProgramName` varchar(255) default NULL,
  `BeginTime` datetime default NULL,
  `EndTime` datetime default NULL,
  `Weeks` varchar(255) default NULL,
  `DeviceIds` text,
  `PlayerIds` text,
  PRIMARY KEY (`ID`),
  KEY `ProgramId` (`ProgramId`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `category` (
  `Id` varchar(64) NOT NULL,
  `Name` varchar(255) default NULL,
  `Type` varchar(64) default NULL,
  `Remark` varchar(255) default NULL,
  PRIMARY KEY (`Id`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `scheduling` (
  `Id` varchar(64) NOT NULL,
  `Name` varchar(255) default NULL,
  `CreateUserId` varchar(64) default NULL,
  `CreateTime` datetime default NULL,
  `ModifyUserId` varchar(64) default NULL,
  `ModifyTime` datetime default NULL,
  `Remark` varchar(255) default NULL,
  `CategoryId` varchar(64) default NULL,
  PRIMARY KEY (`Id`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `schedulingcontent` (
  `Id` varchar(64) NOT NULL,
  `Name` varchar(255) default NULL,
  `ProgramId` varchar(64) default NULL,
  `SchedulingId` varchar(64) default NULL,
  `BeginTime` datetime default NULL,
  `EndTime` datetime default NULL,
  `Date` datetime default NULL,
  PRIMARY KEY (`Id`),
  KEY `SchedulingId` (`SchedulingId`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `timeline` (
  `ID` varchar(64) NOT NULL,
  `PlineId` varchar(64) default NULL,
  `EleId` varchar(255) default NULL,
  `EleName` varchar(255) default NULL,
  PRIMARY KEY (`ID`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `timepart` (
  `ID` varchar(64) NOT NULL,
  `LineId` varchar(64) default NULL,
  `Name` varchar(255) default NULL,
  `IsTiming` varchar(16) default NULL,
  `Begintime` varchar(64) default NULL,
  `Length` int NOT NULL default 0,
  `Mode` varchar(64) default NULL,
  `Remark` varchar(255) default NULL,
  PRIMARY KEY (`ID`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `timeslotuser` (
  `Id` varchar(64) NOT NULL,
  `UserId` varchar(64) default NULL,
  `ManagerUserId` varchar(64) default NULL,
  `TimeSlotId` varchar(64) default NULL,
  `Order` int NOT NULL default 0,
  `CreateTime` datetime default NULL,
  `ModifyTime` datetime default NULL,
  PRIMARY KEY (`Id`)
) DEFAULT CHARSET=utf8;

-- The database structure version: the latest row is the current one (DbUpgradeDAO); the
-- upgrade scripts (web/MysqlScript/Structure) add a row each.
CREATE TABLE IF NOT EXISTS `dbupgrade` (
  `Id` int NOT NULL auto_increment,
  `VersionName` varchar(32) NOT NULL,
  `UpgradeTime` datetime default NULL,
  PRIMARY KEY (`Id`)
) DEFAULT CHARSET=utf8;
INSERT INTO `dbupgrade` (`VersionName`, `UpgradeTime`) SELECT '1.0.0', now() FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM `dbupgrade`);

-- Plays summed per device, hour (day) and item from the log tables (StatisticDAO).
CREATE TABLE IF NOT EXISTS `statistics_hour` (
  `DeviceId` varchar(255) NOT NULL,
  `LogDate` datetime NOT NULL,
  `Url` varchar(1000) default NULL,
  `Type` varchar(255) default NULL,
  `Times` bigint NOT NULL default 0,
  `Len` bigint NOT NULL default 0,
  KEY `DeviceId` (`DeviceId`,`LogDate`)
) DEFAULT CHARSET=utf8;
CREATE TABLE IF NOT EXISTS `statistics_day` LIKE `statistics_hour`;

CREATE TABLE IF NOT EXISTS `playeronline` (
  `Id` varchar(64) NOT NULL,
  `DeviceId` varchar(255) NOT NULL,
  `LogDate` datetime NOT NULL,
  `OnlineTime` bigint NOT NULL default 0,
  PRIMARY KEY (`Id`),
  KEY `DeviceId` (`DeviceId`,`LogDate`)
) DEFAULT CHARSET=utf8;
CREATE TABLE IF NOT EXISTS `playerruntime` (
  `Id` varchar(64) NOT NULL,
  `DeviceId` varchar(255) NOT NULL,
  `LogDate` datetime NOT NULL,
  `Runtime` bigint NOT NULL default 0,
  PRIMARY KEY (`Id`),
  KEY `DeviceId` (`DeviceId`,`LogDate`)
) DEFAULT CHARSET=utf8;

-- Ad playlists and their ads; adplayerref: the players (player.Id) each ad is sent to.
CREATE TABLE IF NOT EXISTS `adlist` (
  `Id` varchar(64) NOT NULL,
  `Name` varchar(255) default NULL,
  `Type` varchar(64) default NULL,
  `Remark` varchar(1024) default NULL,
  `CreateUserId` varchar(64) default NULL,
  `CreateTime` datetime default NULL,
  `AdModifyTime` datetime default NULL,
  PRIMARY KEY (`Id`),
  KEY `Name` (`Name`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `ad` (
  `Id` varchar(64) NOT NULL,
  `AdListId` varchar(64) default NULL,
  `Name` varchar(255) default NULL,
  `Path` varchar(1024) default NULL,
  `Type` varchar(64) default NULL,
  `BeginDate` datetime default NULL,
  `EndDate` datetime default NULL,
  `BeginTime` datetime default NULL,
  `IsTiming` tinyint(1) NOT NULL default 0,
  `Length` int NOT NULL default 0,
  `Volume` int NOT NULL default 0,
  `Priority` int NOT NULL default 0,
  `Bak0` varchar(255) default NULL,
  `State` varchar(64) default NULL,
  `SendTime` datetime default NULL,
  `SendUserId` varchar(64) default NULL,
  `CheckTime` datetime default NULL,
  `CheckUserId` varchar(64) default NULL,
  `UncheckTime` datetime default NULL,
  `UncheckUserId` varchar(64) default NULL,
  `ModifyTime` datetime default NULL,
  `ModifyUserId` varchar(64) default NULL,
  `ResubmitTime` datetime default NULL,
  `ResubmitUserId` varchar(64) default NULL,
  PRIMARY KEY (`Id`),
  KEY `AdListId` (`AdListId`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `adplayerref` (
  `AdId` varchar(64) NOT NULL,
  `PlayerId` varchar(64) NOT NULL,
  KEY `AdId` (`AdId`),
  KEY `PlayerId` (`PlayerId`)
) DEFAULT CHARSET=utf8;

-- Areas (cities) for the weather; weather rows name the area's Url as CityId.
CREATE TABLE IF NOT EXISTS `area` (
  `Id` varchar(64) NOT NULL,
  `ParentId` varchar(64) default NULL,
  `Name` varchar(255) default NULL,
  `DisplayName` varchar(255) default NULL,
  `Url` varchar(1024) default NULL,
  `Level` int NOT NULL default 0,
  `CityX` varchar(64) default NULL,
  `CityY` varchar(64) default NULL,
  `ShouldCollect` tinyint(1) NOT NULL default 0,
  PRIMARY KEY (`Id`),
  KEY `ParentId` (`ParentId`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `currentweather` (
  `Id` varchar(64) NOT NULL,
  `CityId` varchar(255) default NULL,
  `CollectTime` datetime default NULL,
  `WindDirection` varchar(255) default NULL,
  `WindLevel` int NOT NULL default 0,
  `Humidity` varchar(64) default NULL,
  `Temperature` varchar(64) default NULL,
  `IssueTime` datetime default NULL,
  `DisplayName` varchar(255) default NULL,
  PRIMARY KEY (`Id`),
  KEY `CityId` (`CityId`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `weather` (
  `Id` varchar(64) NOT NULL,
  `CityId` varchar(255) default NULL,
  `Date` datetime default NULL,
  `CollectTime` datetime default NULL,
  `DayWeather` varchar(255) default NULL,
  `NightWeather` varchar(255) default NULL,
  `MaxTemperature` int NOT NULL default 0,
  `MinTemperature` int NOT NULL default 0,
  `Wind` varchar(255) default NULL,
  `WindDescription` varchar(255) default NULL,
  `IssueTime` datetime default NULL,
  `DisplayName` varchar(255) default NULL,
  PRIMARY KEY (`Id`),
  KEY `CityId` (`CityId`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `datasource` (
  `Id` varchar(64) NOT NULL,
  `Name` varchar(255) default NULL,
  `Src` varchar(1024) default NULL,
  `Remarks` varchar(1024) default NULL,
  `Type` varchar(64) default NULL,
  `Status` varchar(64) default NULL,
  `Time` varchar(64) default NULL,
  PRIMARY KEY (`Id`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `dataexchange` (
  `Id` varchar(64) NOT NULL,
  `TargetId` varchar(255) default NULL,
  `Type` int NOT NULL default 0,
  `Category` int NOT NULL default 0,
  `State` int NOT NULL default 0,
  `InTime` datetime default NULL,
  `OutTime` datetime default NULL,
  `Content` longtext,
  PRIMARY KEY (`Id`),
  KEY `State` (`State`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `dataexchangelog` (
  `Id` varchar(64) default NULL,
  `TargetId` varchar(255) default NULL,
  `Type` int NOT NULL default 0,
  `Category` int NOT NULL default 0,
  `State` int NOT NULL default 0,
  `InTime` datetime default NULL,
  `OutTime` datetime default NULL,
  `Content` longtext,
  `LogTime` datetime default NULL,
  KEY `Id` (`Id`)
) DEFAULT CHARSET=utf8;

-- RSS sources: a name and the feed's address (RssValue).
CREATE TABLE IF NOT EXISTS `rss` (
  `RssID` int NOT NULL auto_increment,
  `RssName` varchar(255) default NULL,
  `RssValue` varchar(2048) default NULL,
  `UpdateTime` datetime default NULL,
  PRIMARY KEY (`RssID`),
  KEY `RssName` (`RssName`)
) DEFAULT CHARSET=utf8;

-- Duty rosters: one per terminal name and week.
CREATE TABLE IF NOT EXISTS `shiftmanager` (
  `ID` varchar(64) NOT NULL,
  `TerminalName` varchar(255) default NULL,
  `Week` varchar(64) default NULL,
  `Content` longtext,
  `Photo` mediumtext,
  `CreateTime` datetime default NULL,
  PRIMARY KEY (`ID`),
  KEY `TerminalName` (`TerminalName`,`Week`)
) DEFAULT CHARSET=utf8;

-- LED screens (LEDModel) and their name/value settings (LEDAttributeModel).
CREATE TABLE IF NOT EXISTS `led` (
  `Id` varchar(64) NOT NULL,
  `Name` varchar(255) default NULL,
  `DeviceId` varchar(64) default NULL,
  `GroupId` varchar(64) default NULL,
  `CreateTime` datetime default NULL,
  PRIMARY KEY (`Id`),
  KEY `DeviceId` (`DeviceId`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `ledattribute` (
  `Id` varchar(64) NOT NULL,
  `LEDId` varchar(64) default NULL,
  `Name` varchar(255) default NULL,
  `Value` text,
  `Remark` varchar(1024) default NULL,
  PRIMARY KEY (`Id`),
  KEY `LEDId` (`LEDId`)
) DEFAULT CHARSET=utf8;

-- LED programs (LEDProgramModel) and their Xml.
CREATE TABLE IF NOT EXISTS `ledprogram` (
  `Id` varchar(64) NOT NULL,
  `Name` varchar(255) default NULL,
  `Type` varchar(64) default NULL,
  `CreateUserId` varchar(64) default NULL,
  `ModifyUserId` varchar(64) default NULL,
  `CreateTime` datetime default NULL,
  `ModifyTime` datetime default NULL,
  `CategoryId` varchar(64) default NULL,
  `Json` longtext,
  PRIMARY KEY (`Id`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `ledprogramcontent` (
  `ProgramId` varchar(64) NOT NULL,
  `Xml` longtext,
  PRIMARY KEY (`ProgramId`)
) DEFAULT CHARSET=utf8;

-- Sends of LED programs to screens (LEDSendModel).
CREATE TABLE IF NOT EXISTS `led_send` (
  `Id` varchar(64) NOT NULL,
  `Name` varchar(255) default NULL,
  `ProgramId` varchar(64) default NULL,
  `DeviceId` varchar(64) default NULL,
  `Type` varchar(64) default NULL,
  `SendState` varchar(64) default NULL,
  `CheckState` varchar(64) default NULL,
  `BeginTime` datetime default NULL,
  `EndTime` datetime default NULL,
  `SendTime` datetime default NULL,
  `CheckTime` datetime default NULL,
  `UncheckTime` datetime default NULL,
  `SendUserId` varchar(64) default NULL,
  `CheckUserId` varchar(64) default NULL,
  `UncheckUserId` varchar(64) default NULL,
  `Data` longtext,
  `Priority` int default 1,
  `Len` int default 0,
  `Order` int default 0,
  `Batch` varchar(255) default NULL,
  PRIMARY KEY (`Id`),
  KEY `DeviceId` (`DeviceId`)
) DEFAULT CHARSET=utf8;

-- Failed sends to LED screens (LedSendErrorModel).
CREATE TABLE IF NOT EXISTS `ledsenderror` (
  `ID` varchar(64) NOT NULL,
  `LedName` varchar(255) default NULL,
  `ProgramName` varchar(255) default NULL,
  `ErrorType` varchar(64) default NULL,
  `ErrorContent` text,
  `CreatedTime` datetime default NULL,
  PRIMARY KEY (`ID`)
) DEFAULT CHARSET=utf8;

-- Wifi (e-ink) boards (WifiBoardModel), their groups and program groups (WifiBoardGroup; root -1).
CREATE TABLE IF NOT EXISTS `wifiboard` (
  `id` int NOT NULL AUTO_INCREMENT,
  `mode` int default NULL,
  `name` varchar(255) default NULL,
  `groupid` int default -1,
  `mac` varchar(64) NOT NULL,
  `battery` double default NULL,
  `width` double default 0,
  `height` double default 0,
  `epdsize` int default 0,
  `planes` int default NULL,
  `sleeptime` int default NULL,
  `version` varchar(64) default NULL,
  `model` varchar(64) default NULL,
  `manufacturer` varchar(255) default NULL,
  `temperature` double default NULL,
  `downloadstate` varchar(64) default NULL,
  `lastreporttime` datetime default NULL,
  PRIMARY KEY (`id`),
  UNIQUE KEY `mac` (`mac`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `wifiboardgroup` (
  `id` int NOT NULL AUTO_INCREMENT,
  `name` varchar(255) default NULL,
  `parentid` int default NULL,
  `modifytime` datetime default NULL,
  `modifyuser` varchar(64) default NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `wifiboardprogramgroup` LIKE `wifiboardgroup`;

-- Board programs (WifiBoardProgram) and their content (WifiBoardProgramContent).
CREATE TABLE IF NOT EXISTS `wifiboardprogram` (
  `id` varchar(64) NOT NULL,
  `name` varchar(255) default NULL,
  `type` int default 0,
  `modifyTime` datetime default NULL,
  `modifyUserId` varchar(64) default NULL,
  `remark` varchar(1024) default NULL,
  `T1` int default 0,
  `T2` int default 0,
  `T3` int default 0,
  `bak` text,
  `categoryid` int default -1,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `wifiboardprogramcontent` (
  `id` int NOT NULL AUTO_INCREMENT,
  `programid` varchar(64) default NULL,
  `content` longtext,
  `thumbnail` longblob,
  PRIMARY KEY (`id`),
  KEY `programid` (`programid`)
) DEFAULT CHARSET=utf8;

-- Programs waiting to go to boards (WifiBoardSend) and what went (WifiBoardSendHis).
CREATE TABLE IF NOT EXISTS `wifiboardsend` (
  `id` int NOT NULL AUTO_INCREMENT,
  `cmdid` varchar(64) default NULL,
  `mac` varchar(64) default NULL,
  `name` varchar(255) default NULL,
  `createtime` datetime default NULL,
  `sendtime` datetime default NULL,
  `programid` varchar(64) default NULL,
  `programname` varchar(255) default NULL,
  `synchronizecontents` int default NULL,
  `thumbnail` longblob,
  `refreshside` varchar(16) default NULL,
  `pattern` int default 0,
  PRIMARY KEY (`id`),
  KEY `mac` (`mac`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `wifiboardsendhis` (
  `id` int NOT NULL AUTO_INCREMENT,
  `cmdid` varchar(64) default NULL,
  `mac` varchar(64) default NULL,
  `name` varchar(255) default NULL,
  `programid` varchar(64) default NULL,
  `programname` varchar(255) default NULL,
  `synchronizecontents` int default NULL,
  `snapshot` longblob,
  `sendtime` datetime default NULL,
  `updatetime` datetime default NULL,
  `sender` varchar(64) default NULL,
  `state` int default 0,
  `refreshside` varchar(16) default NULL,
  `remark` varchar(1024) default NULL,
  PRIMARY KEY (`id`),
  KEY `mac` (`mac`)
) DEFAULT CHARSET=utf8;

-- Data contexts of board programs (WifiBoardDataContext), bound to boards by mac, and the
-- comments on the columns of the views they read (wifiboardviewcomment).
CREATE TABLE IF NOT EXISTS `wifiboarddatacontext` (
  `id` int NOT NULL AUTO_INCREMENT,
  `name` varchar(255) default NULL,
  `catalog` varchar(255) default NULL,
  `content` longtext,
  `modifytime` datetime default NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `wifiboarddatacontextbind` (
  `mac` varchar(64) NOT NULL,
  `datacontextid` int NOT NULL,
  PRIMARY KEY (`mac`, `datacontextid`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `wifiboardviewcomment` (
  `id` int NOT NULL AUTO_INCREMENT,
  `source` varchar(255) default NULL,
  `comment` varchar(1024) default NULL,
  `column` varchar(255) default NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8;

-- Media library: one row per file (Path under the web root), its recycle bin and recipes.
CREATE TABLE IF NOT EXISTS `resource` (
  `Id` bigint NOT NULL,
  `Name` varchar(255) default NULL,
  `Path` varchar(700) default NULL,
  `Size` bigint default 0,
  `Extension` varchar(32) default NULL,
  `Category` varchar(32) default NULL,
  `Hash` varchar(64) default NULL,
  `ModifyTime` datetime default NULL,
  `ModifyUser` varchar(255) default NULL,
  `Duration` decimal(18,3) default 0,
  `State` int default -1,
  PRIMARY KEY (`Id`),
  KEY `Path` (`Path`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `recyclebin` (
  `Id` varchar(64) NOT NULL,
  `RecycleType` varchar(32) default NULL,
  `ObjIdStr` varchar(64) default NULL,
  `ObjIdNumber` bigint default NULL,
  `CreateTime` datetime default NULL,
  `CreateUserId` varchar(64) default NULL,
  `ModifyTime` datetime default NULL,
  `ModifyUserId` varchar(64) default NULL,
  PRIMARY KEY (`Id`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `resourcerecipe` (
  `Id` varchar(64) NOT NULL,
  `Name` varchar(255) default NULL,
  `State` varchar(16) default 'empty',
  `Type` varchar(16) default NULL,
  `CreateTime` datetime default NULL,
  `CreateUserId` varchar(64) default NULL,
  `TimePartId` varchar(64) default NULL,
  `ModifyTime` datetime default NULL,
  `ModifyUserId` varchar(64) default NULL,
  `Remark` varchar(1000) default NULL,
  PRIMARY KEY (`Id`),
  KEY `Name` (`Name`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `resourcerecipeitem` (
  `Id` varchar(64) NOT NULL,
  `RecipeId` varchar(64) default NULL,
  `Name` varchar(255) default NULL,
  `Path` varchar(700) default NULL,
  `Type` varchar(32) default NULL,
  `Length` int default 0,
  `Priority` int default 0,
  `Volume` int default 0,
  `State` varchar(16) default 'unchecked',
  `CheckTime` datetime default NULL,
  `CheckUserId` varchar(64) default NULL,
  PRIMARY KEY (`Id`),
  KEY `RecipeId` (`RecipeId`)
) DEFAULT CHARSET=utf8;

-- Players' interaction actions (PlayerActionModel).
CREATE TABLE IF NOT EXISTS `playeraction` (
  `Id` varchar(64) NOT NULL,
  `ResponderId` varchar(255) default NULL,
  `Action` varchar(255) default NULL,
  `DeviceId` varchar(255) default NULL,
  `ActionType` varchar(255) default NULL,
  `ActionTime` varchar(64) default NULL,
  `Content` text,
  `Target` varchar(255) default NULL,
  `LocationX` varchar(64) default NULL,
  `LocationY` varchar(64) default NULL,
  `Ip` varchar(64) default NULL,
  `CreateTime` datetime default NULL,
  PRIMARY KEY (`Id`)
) DEFAULT CHARSET=utf8;

-- Players' run time a day in seconds (PlayerRuntimeModel); also their online time.
-- Players' online/offline changes.
CREATE TABLE IF NOT EXISTS `playervariation` (
  `Id` varchar(64) NOT NULL,
  `DeviceId` varchar(255) NOT NULL,
  `Variation` int NOT NULL default 0,
  `RefreshTime` datetime NOT NULL,
  PRIMARY KEY (`Id`),
  KEY `DeviceId` (`DeviceId`,`RefreshTime`)
) DEFAULT CHARSET=utf8;

-- Synchronised-playback groups and their members (SycGroupModel, the sysconfig columns).
CREATE TABLE IF NOT EXISTS `sycgroup` LIKE `sysconfig`;

-- Devices' video calls: the called devices, and the calls' log.
CREATE TABLE IF NOT EXISTS `rtccall` (
  `SerialNo` varchar(64) NOT NULL,
  `FromDevice` varchar(255) default NULL,
  `FromIP` varchar(64) default NULL,
  `CallType` int NOT NULL default 0,
  `ToDevice` varchar(255) NOT NULL,
  `CallTime` datetime default NULL,
  `CallName` varchar(255) default NULL,
  `ServiceType` varchar(255) default NULL,
  `Received` int NOT NULL default 0,
  `KeepTime` datetime default NULL,
  PRIMARY KEY (`SerialNo`,`ToDevice`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `rtccalllog` (
  `Id` varchar(64) NOT NULL default (uuid()),
  `SerialNo` varchar(64) default NULL,
  `FromDevice` varchar(255) default NULL,
  `FromIP` varchar(64) default NULL,
  `ToDevice` varchar(255) default NULL,
  `CallType` int NOT NULL default 0,
  `CallTime` datetime default NULL,
  `CallName` varchar(255) default NULL,
  `ServiceType` varchar(64) default NULL,
  `DeviceId` varchar(255) default NULL,
  `State` int NOT NULL default 0,
  `UpdateTime` datetime default NULL,
  `RecordFile` varchar(1024) default NULL,
  PRIMARY KEY (`Id`),
  KEY `SerialNo` (`SerialNo`)
) DEFAULT CHARSET=utf8;


-- The queue engine's own tables (its stand-in, stubs/QueueEngine): one column a property of its
-- row type (Queue.Helper).
CREATE TABLE IF NOT EXISTS `queueconfig` (
  `ID` varchar(64) NOT NULL,
  `SysName` varchar(255) default NULL,
  `MoreInfo` text,
  `Flag` varchar(64) default NULL,
  PRIMARY KEY (`ID`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `queueprintconfig` (
  `ID` varchar(64) NOT NULL,
  `Name` varchar(255) default NULL,
  `Content` longtext,
  `N1` int NOT NULL default 0,
  `T1` datetime default NULL,
  PRIMARY KEY (`ID`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `queueservergroup` (
  `ID` varchar(255) NOT NULL,
  `GroupName` varchar(255) default NULL,
  `ParentID` varchar(255) default NULL,
  `Remark` varchar(1024) default NULL,
  `ModifiedBy` varchar(64) default NULL,
  `ModifiedTime` datetime default NULL,
  PRIMARY KEY (`ID`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `queueservertype` (
  `TypeID` varchar(64) NOT NULL,
  `TypeName` varchar(255) default NULL,
  `GroupID` varchar(255) default NULL,
  `Prefix` varchar(16) default NULL,
  `C1` varchar(255) default NULL,
  PRIMARY KEY (`TypeID`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `queueuser` (
  `UserID` varchar(64) NOT NULL,
  `Account` varchar(64) default NULL,
  `Password` varchar(255) default NULL,
  `UserName` varchar(255) default NULL,
  `Sex` varchar(16) default NULL,
  `Job` varchar(255) default NULL,
  `Level` int NOT NULL default 0,
  `Photo` longblob,
  `PhotoHash` varchar(255) default NULL,
  `C1` varchar(255) default NULL,
  PRIMARY KEY (`UserID`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `queuewin` (
  `WinID` varchar(64) NOT NULL,
  `WinNumber` varchar(64) default NULL,
  `WinName` varchar(255) default NULL,
  `CallID` varchar(255) default NULL,
  `LEDID` varchar(255) default NULL,
  `ShowNumID` varchar(255) default NULL,
  `EvaluatingID` varchar(255) default NULL,
  `DeviceId` varchar(255) default NULL,
  PRIMARY KEY (`WinID`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `queuewin2servertype` (
  `WinID` varchar(64) NOT NULL,
  `TypeID` varchar(64) NOT NULL,
  KEY `WinID` (`WinID`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `queuewin2user` (
  `WinID` varchar(64) NOT NULL,
  `UserID` varchar(64) NOT NULL,
  KEY `WinID` (`WinID`)
) DEFAULT CHARSET=utf8;

-- Tickets (State waiting, calling, processing, finished, timeout, abandon) and the history
-- record of each finished one, with its rating.
CREATE TABLE IF NOT EXISTS `queuerecord` (
  `ID` varchar(64) NOT NULL,
  `Queue` varchar(64) default NULL,
  `TypeID` varchar(64) default NULL,
  `TypeName` varchar(255) default NULL,
  `State` varchar(32) default NULL,
  `CreateTime` datetime default NULL,
  `CallTime` datetime default NULL,
  `StartTime` datetime default NULL,
  `FinishTime` datetime default NULL,
  `ProcessWindowID` varchar(64) default NULL,
  `ProcessWindowNumber` varchar(64) default NULL,
  `UserID` varchar(64) default NULL,
  `UserName` varchar(255) default NULL,
  `IDCardNo` varchar(64) default NULL,
  `CardName` varchar(255) default NULL,
  PRIMARY KEY (`ID`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `queuerecordhis` LIKE `queuerecord`;
ALTER TABLE `queuerecordhis` ADD COLUMN IF NOT EXISTS `Evaluation` varchar(255) default NULL,
  ADD COLUMN IF NOT EXISTS `EvaluationTime` datetime default NULL,
  ADD COLUMN IF NOT EXISTS `Sorce` int NOT NULL default 0;

-- Queue data pushed by an outside queue system for players (QueueModel).
CREATE TABLE IF NOT EXISTS `queue` (
  `Id` varchar(64) NOT NULL,
  `Number` varchar(64) default NULL,
  `Window` varchar(255) default NULL,
  `Business` varchar(255) default NULL,
  `CreateTime` datetime default NULL,
  `BusinessCount` int NOT NULL default 0,
  `AllCount` int NOT NULL default 0,
  `IsSend` tinyint(1) NOT NULL default 0,
  `DeivceId` varchar(255) default NULL,
  `Code` varchar(255) default NULL,
  PRIMARY KEY (`Id`),
  KEY `DeivceId` (`DeivceId`)
) DEFAULT CHARSET=utf8;

-- The hospital guidance system (HWG) stand-in's data (stubs/HWG): settings, base data from the
-- hospital's HIS, terminals bound to rooms, queues, schedules and wards.
CREATE TABLE IF NOT EXISTS `hwg_configs` (
  `ID` varchar(64) NOT NULL,
  `Module` varchar(32) default NULL,
  `InputStr` varchar(255) default NULL,
  `ParamCode` varchar(32) default NULL,
  `ParamName` varchar(255) default NULL,
  `ParamValue` varchar(1000) default NULL,
  `StopFlag` varchar(8) default '0',
  `DepartmentID` varchar(64) default NULL,
  `DepartmentName` varchar(255) default NULL,
  PRIMARY KEY (`ID`),
  KEY `ParamCode` (`ParamCode`)
) DEFAULT CHARSET=utf8;

INSERT IGNORE INTO `hwg_configs` (`ID`, `Module`, `InputStr`, `ParamCode`, `ParamName`, `ParamValue`) VALUES
('0100001', '01', '系统参数', '0100001', '媒体服务地址', 'http://127.0.0.1:6101/Services/MediaService.asmx'),
('0100002', '01', '系统参数', '0100002', '资源服务器地址', 'http://127.0.0.1:6101'),
('0300001', '03', '门诊参数', '0300001', '显示全部班次(0:只显示当前班次)', '1'),
('0400004', '04', '医技参数', '0400004', '样式H资源类型', '1'),
('1500001', '15', '病区对讲', '1500001', '是否呼叫', '1'),
('1500002', '15', '病区对讲', '1500002', '呼叫次数', '2');

CREATE TABLE IF NOT EXISTS `hwg_hospital` (
  `HospitalCode` varchar(64) NOT NULL,
  `HospitalName` varchar(255) default NULL,
  PRIMARY KEY (`HospitalCode`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `hwg_department` (
  `DepartmentID` varchar(64) NOT NULL,
  `DepartmentCode` varchar(64) default NULL,
  `DepartmentName` varchar(255) default NULL,
  `DepartmentType` varchar(8) default '1',
  PRIMARY KEY (`DepartmentID`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `hwg_employee` (
  `EmployeeID` varchar(64) NOT NULL,
  `EmployeeCode` varchar(64) default NULL,
  `EmployeeName` varchar(255) default NULL,
  `DepartmentID` varchar(64) default NULL,
  `RoleCode` varchar(32) default NULL,
  `Status` varchar(32) default NULL,
  `DoctorTitle` varchar(255) default NULL,
  `DoctorIntroduction` text,
  `DocType` varchar(32) default 'GeneralDoctor',
  PRIMARY KEY (`EmployeeID`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `hwg_room` (
  `RoomID` varchar(64) NOT NULL,
  `RoomName` varchar(255) default NULL,
  `RoomNameEn` varchar(255) default NULL,
  `RoomNo` varchar(32) default NULL,
  `DepartmentID` varchar(64) default NULL,
  `DoctorID` varchar(64) default NULL,
  PRIMARY KEY (`RoomID`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `hwg_terminal` (
  `TDID` varchar(64) NOT NULL,
  `DeviceId` varchar(128) default NULL,
  `DeviceName` varchar(255) default NULL,
  `DeviceCode` varchar(64) default NULL,
  `Bak1` varchar(255) default NULL,
  PRIMARY KEY (`TDID`),
  KEY `DeviceId` (`DeviceId`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `hwg_mterminal` (
  `MterID` varchar(64) NOT NULL,
  `DeviceId` varchar(128) default NULL,
  `AddressID` varchar(64) default NULL,
  `AddressName` varchar(255) default NULL,
  `DepartmentID` varchar(64) default NULL,
  `DeviceCode` varchar(64) default NULL,
  `DeviceType` varchar(64) default NULL,
  PRIMARY KEY (`MterID`),
  KEY `DeviceId` (`DeviceId`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `hwg_queue` (
  `ID` varchar(64) NOT NULL,
  `QueueNo` int default 0,
  `PrintQueueNo` varchar(64) default NULL,
  `PatiInfoID` varchar(64) default NULL,
  `PatiInfoName` varchar(255) default NULL,
  `Sex` varchar(8) default NULL,
  `StateID` int default 1,
  `QueueType` varchar(8) default 'A',
  `DepartmentID` varchar(64) default NULL,
  `RoomID` varchar(64) default NULL,
  `DoctorID` varchar(64) default NULL,
  `RegDate` datetime default NULL,
  `ShiftNo` varchar(8) default NULL,
  `Priority` int default 0,
  `RsrctypeId` varchar(32) default NULL,
  PRIMARY KEY (`ID`),
  UNIQUE KEY `Patient` (`PatiInfoID`, `DepartmentID`, `QueueType`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `hwg_schedule` (
  `ID` varchar(64) NOT NULL,
  `DepartmentID` varchar(64) default NULL,
  `DoctorID` varchar(64) default NULL,
  `WeekdayNum` int default 1,
  `WorkSessionID` varchar(8) default '1',
  `WorkSessionName` varchar(64) default NULL,
  `ResourceAmount` int default 0,
  `PromptedAmount` int default 0,
  `Status` varchar(32) default NULL,
  PRIMARY KEY (`ID`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `hwg_wardpati` (
  `InPatientNo` varchar(64) NOT NULL,
  `DepartmentID` varchar(64) default NULL,
  `PatientName` varchar(255) default NULL,
  `Sex` varchar(8) default NULL,
  `Age` varchar(16) default NULL,
  `AdmissDate` datetime default NULL,
  `BedRoomNo` varchar(32) default NULL,
  `BedNo` varchar(32) default NULL,
  `ChargeType` varchar(64) default NULL,
  `TendStatus` varchar(64) default NULL,
  `DocId` varchar(64) default NULL,
  `NrsId` varchar(64) default NULL,
  PRIMARY KEY (`InPatientNo`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `hwg_wardinfo` (
  `ID` varchar(64) NOT NULL,
  `DepartmentID` varchar(64) default NULL,
  `wardInfoName` varchar(255) default NULL,
  `wardInfoValue` varchar(1000) default NULL,
  `Sort` int default 0,
  PRIMARY KEY (`ID`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `hwg_operation` (
  `OperationID` varchar(64) NOT NULL,
  `DepartmentID` varchar(64) default NULL,
  `PatiName` varchar(255) default NULL,
  `RoomName` varchar(255) default NULL,
  `OperTime` varchar(64) default NULL,
  `State` varchar(64) default NULL,
  PRIMARY KEY (`OperationID`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `hwg_queueprintconfig` (
  `ID` varchar(64) NOT NULL,
  `C1` varchar(255) default NULL,
  `Content` text,
  `N1` int default 0,
  `T1` datetime default NULL,
  PRIMARY KEY (`ID`)
) DEFAULT CHARSET=utf8;

-- Ward media: wards, departments (joined to wards by wmwarddeptref), rooms, beds, the wards a
-- user may manage, the devices bound to a ward's rooms and beds, and the inpatients in the beds.
CREATE TABLE IF NOT EXISTS `wmward` (
  `Id` varchar(64) NOT NULL,
  `WardCode` varchar(64) NOT NULL,
  `Name` varchar(255) default NULL,
  `WardName` varchar(255) default NULL,
  `Type` varchar(64) default NULL,
  `OrderNo` varchar(32) default NULL,
  `CreateId` varchar(64) default NULL,
  `CreateTime` datetime default NULL,
  `ModifyId` varchar(64) default NULL,
  `ModifyTime` datetime default NULL,
  PRIMARY KEY (`Id`),
  UNIQUE KEY `WardCode` (`WardCode`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `wmdept` (
  `Id` varchar(64) NOT NULL,
  `DeptCode` varchar(64) NOT NULL,
  `DeptName` varchar(255) default NULL,
  `Type` varchar(64) default NULL,
  `OrderNo` varchar(32) default NULL,
  `CreateId` varchar(64) default NULL,
  `CreateTime` datetime default NULL,
  `ModifyId` varchar(64) default NULL,
  `ModifyTime` datetime default NULL,
  PRIMARY KEY (`Id`),
  UNIQUE KEY `DeptCode` (`DeptCode`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `wmwarddeptref` (
  `Id` varchar(64) NOT NULL,
  `WardId` varchar(64) NOT NULL,
  `DeptId` varchar(64) NOT NULL,
  `OrderNo` int default NULL,
  `CreateId` varchar(64) default NULL,
  `CreateTime` datetime default NULL,
  PRIMARY KEY (`Id`),
  KEY `WardId` (`WardId`),
  KEY `DeptId` (`DeptId`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `wmwardroom` (
  `Id` varchar(64) NOT NULL,
  `RoomId` varchar(64) default NULL,
  `WardCode` varchar(64) NOT NULL,
  `Room` varchar(255) default NULL,
  `Enable` varchar(8) default NULL,
  `OrderNo` varchar(32) default NULL,
  `CallNumber` varchar(64) default NULL,
  `CreateId` varchar(64) default NULL,
  `CreateTime` datetime default NULL,
  `ModifyId` varchar(64) default NULL,
  `ModifyTime` datetime default NULL,
  PRIMARY KEY (`Id`),
  KEY `WardCode` (`WardCode`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `wmwardbed` (
  `Id` varchar(64) NOT NULL,
  `WardCode` varchar(64) NOT NULL,
  `Bed` varchar(255) default NULL,
  `RoomId` varchar(64) default NULL,
  `OrderNo` varchar(32) default NULL,
  `CreateId` varchar(64) default NULL,
  `CreateTime` datetime default NULL,
  `ModifyId` varchar(64) default NULL,
  `ModifyTime` datetime default NULL,
  PRIMARY KEY (`Id`),
  KEY `WardCode` (`WardCode`),
  KEY `RoomId` (`RoomId`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `wmwarduserref` (
  `Id` varchar(64) NOT NULL,
  `UserId` varchar(64) NOT NULL,
  `WardCode` varchar(64) NOT NULL,
  PRIMARY KEY (`Id`),
  KEY `UserId` (`UserId`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `wminpatient` (
  `Id` varchar(64) NOT NULL,
  `inHospitalId` varchar(64) default NULL,
  `patientName` varchar(255) default NULL,
  `sex` varchar(16) default NULL,
  `age` varchar(16) default NULL,
  `WardCode` varchar(64) default NULL,
  `deptCode` varchar(64) default NULL,
  `BedId` varchar(64) default NULL,
  `nurseLevelId` varchar(64) default NULL,
  `doctorName` varchar(255) default NULL,
  `InTime` datetime default NULL,
  `OutTime` datetime default NULL,
  PRIMARY KEY (`Id`),
  KEY `BedId` (`BedId`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `wmdoctorinfo` (
  `Id` varchar(64) NOT NULL,
  `DoctorName` varchar(255) default NULL,
  `Path` varchar(1024) default NULL,
  `PictureName` varchar(255) default NULL,
  `DoctorCode` varchar(64) NOT NULL,
  `DeptCode` varchar(64) default NULL,
  `WardCode` varchar(64) default NULL,
  `DoctorType` varchar(64) default NULL,
  `DoctorTitle` varchar(255) default NULL,
  `Sex` varchar(16) default NULL,
  `Introduction` text,
  `GoodAt` text,
  `IconResourceId` varchar(64) default NULL,
  `VideoResourceId` varchar(64) default NULL,
  `IsDisplay` varchar(8) default NULL,
  `OrderNo` varchar(32) default NULL,
  `Enable` varchar(8) default NULL,
  `CreateId` varchar(64) default NULL,
  `CreateTime` datetime default NULL,
  `ModifyId` varchar(64) default NULL,
  `ModifyTime` datetime default NULL,
  PRIMARY KEY (`Id`),
  KEY `WardCode` (`WardCode`),
  KEY `DoctorCode` (`DoctorCode`,`DeptCode`)
) DEFAULT CHARSET=utf8;

-- Ward-media files (videos, pictures): State 1 uploaded, 2 converted; StateCode the review state.
CREATE TABLE IF NOT EXISTS `wmresource` (
  `RescourceId` varchar(64) NOT NULL,
  `Name` varchar(255) default NULL,
  `Path` varchar(1024) default NULL,
  `Size` bigint default NULL,
  `Extension` varchar(32) default NULL,
  `Category` int default NULL,
  `Duration` decimal(12,2) default NULL,
  `State` int default NULL,
  `StateDesc` varchar(255) default NULL,
  `AccessTime` datetime default NULL,
  `CreateId` varchar(64) default NULL,
  `CreateTime` datetime default NULL,
  `ModifyId` varchar(64) default NULL,
  `ModifyTime` datetime default NULL,
  `StateCode` varchar(32) default NULL,
  `LocalPath` varchar(1024) default NULL,
  PRIMARY KEY (`RescourceId`)
) DEFAULT CHARSET=utf8;

-- Live TV: categories, stream servers, channels, and channel groups (one for the whole hospital,
-- WardCode 'all', and one a ward) with their channels in order.
CREATE TABLE IF NOT EXISTS `wmchannelcategory` (
  `Id` varchar(64) NOT NULL,
  `Name` varchar(255) default NULL,
  `OrderNo` varchar(32) default NULL,
  `CreateId` varchar(64) default NULL,
  `CreateTime` datetime default NULL,
  `ModifyId` varchar(64) default NULL,
  `ModifyTime` datetime default NULL,
  PRIMARY KEY (`Id`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `wmchannelserver` (
  `Id` varchar(64) NOT NULL,
  `Name` varchar(255) default NULL,
  `Ip` varchar(64) default NULL,
  `Port` varchar(16) default NULL,
  `PublishPath` varchar(1024) default NULL,
  `Type` varchar(32) default NULL,
  `Protocol` varchar(32) default NULL,
  `Enable` varchar(8) default NULL,
  `OrderNo` varchar(32) default NULL,
  `CreateId` varchar(64) default NULL,
  `CreateTime` datetime default NULL,
  `ModifyId` varchar(64) default NULL,
  `ModifyTime` datetime default NULL,
  PRIMARY KEY (`Id`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `wmchannel` (
  `Id` varchar(64) NOT NULL,
  `ServiceName` varchar(255) default NULL,
  `ChannelName` varchar(255) default NULL,
  `ChannelCateId` varchar(64) default NULL,
  `ServerId` varchar(64) default NULL,
  `Enable` varchar(8) default NULL,
  `OrderNo` varchar(32) default NULL,
  `Path` varchar(1024) default NULL,
  `CreateId` varchar(64) default NULL,
  `CreateTime` datetime default NULL,
  `ModifyId` varchar(64) default NULL,
  `ModifyTime` datetime default NULL,
  PRIMARY KEY (`Id`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `wmchannelgroup` (
  `Id` varchar(64) NOT NULL,
  `Name` varchar(255) default NULL,
  `Belong` varchar(8) default NULL,
  `WardCode` varchar(64) default NULL,
  `WardName` varchar(255) default NULL,
  `IsDefault` varchar(8) default NULL,
  `CreateId` varchar(64) default NULL,
  `CreateTime` datetime default NULL,
  `ModifyId` varchar(64) default NULL,
  `ModifyTime` datetime default NULL,
  PRIMARY KEY (`Id`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `wmchannelgroupref` (
  `Id` varchar(64) NOT NULL,
  `GroupId` varchar(64) NOT NULL,
  `ChannelId` varchar(64) NOT NULL,
  `OrderNo` int default NULL,
  `CreateId` varchar(64) default NULL,
  `CreateTime` datetime default NULL,
  PRIMARY KEY (`Id`),
  KEY `GroupId` (`GroupId`),
  KEY `ChannelId` (`ChannelId`)
) DEFAULT CHARSET=utf8;

-- The bedside terminal's modules (a fixed list: the screens a terminal opens), module groups
-- with their modules in order, and the television (player) each group is bound to.
CREATE TABLE IF NOT EXISTS `wmtvmodule` (
  `Id` varchar(64) NOT NULL,
  `ModuleCode` varchar(64) NOT NULL,
  `ModuleName` varchar(255) default NULL,
  `ModuleValue` varchar(1024) default NULL,
  `ModuleIcon` varchar(1024) default NULL,
  `Enable` int default 1,
  `OrderNo` int default 0,
  `CreateId` varchar(64) default NULL,
  `CreateTime` datetime default NULL,
  `ModifyId` varchar(64) default NULL,
  `ModifyTime` datetime default NULL,
  PRIMARY KEY (`Id`),
  UNIQUE KEY `ModuleCode` (`ModuleCode`)
) DEFAULT CHARSET=utf8;

INSERT IGNORE INTO `wmtvmodule` (`Id`, `ModuleCode`, `ModuleName`, `Enable`, `OrderNo`) VALUES
  ('wmtvmodule-live', 'live', '电视直播', 1, 1),
  ('wmtvmodule-vod', 'vod', '视频点播', 1, 2),
  ('wmtvmodule-hospital', 'hospital', '医院信息', 1, 3),
  ('wmtvmodule-doctor', 'doctor', '医护介绍', 1, 4),
  ('wmtvmodule-questionnaire', 'questionnaire', '满意度调查', 1, 5);

CREATE TABLE IF NOT EXISTS `wmtvmodulegroup` (
  `Id` varchar(64) NOT NULL,
  `Name` varchar(255) default NULL,
  `IsDefault` varchar(8) default NULL,
  `OrderNo` int default 0,
  `Belong` varchar(8) default NULL,
  `WardCode` varchar(64) default NULL,
  `WardName` varchar(255) default NULL,
  `CreateId` varchar(64) default NULL,
  `CreateTime` datetime default NULL,
  `ModifyId` varchar(64) default NULL,
  `ModifyTime` datetime default NULL,
  PRIMARY KEY (`Id`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `wmtvmodulegroupref` (
  `Id` varchar(64) NOT NULL,
  `GroupId` varchar(64) NOT NULL,
  `ModuleId` varchar(64) NOT NULL,
  `OrderNo` int default NULL,
  `CreateId` varchar(64) default NULL,
  `CreateTime` datetime default NULL,
  PRIMARY KEY (`Id`),
  KEY `GroupId` (`GroupId`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `wmtvmodulegrouptv` (
  `Id` varchar(64) NOT NULL,
  `GroupId` varchar(64) NOT NULL,
  `TelevisionId` varchar(64) NOT NULL,
  `CreateId` varchar(64) default NULL,
  `CreateTime` datetime default NULL,
  PRIMARY KEY (`Id`),
  UNIQUE KEY `TelevisionId` (`TelevisionId`)
) DEFAULT CHARSET=utf8;

-- Patient questionnaires: state 1 not published, 2 published, 3 deleted; check_state 1 not
-- reviewed, 2 passed. Questions and options in order, the options terminals chose, and the log.
CREATE TABLE IF NOT EXISTS `wmquestionaire` (
  `questionaireId` varchar(64) NOT NULL,
  `name` varchar(255) default NULL,
  `startWord` text,
  `endWord` text,
  `version` int default 1,
  `state` int default 1,
  `check_state` int default 1,
  `CheckWord` varchar(1024) default NULL,
  `OrderNo` varchar(32) default NULL,
  `Count` int default 0,
  `LastPublishTime` varchar(32) default NULL,
  `LastPublishName` varchar(255) default NULL,
  `CreateId` varchar(64) default NULL,
  `CreateTime` datetime default NULL,
  `ModifyName` varchar(255) default NULL,
  `ModifyTime` datetime default NULL,
  PRIMARY KEY (`questionaireId`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `wmquestion` (
  `questionId` varchar(64) NOT NULL,
  `questionaireId` varchar(64) NOT NULL,
  `question` text,
  `optionType` int default NULL,
  `OrderNo` int default NULL,
  PRIMARY KEY (`questionId`),
  KEY `questionaireId` (`questionaireId`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `wmquestionoption` (
  `Id` varchar(64) NOT NULL,
  `questionId` varchar(64) NOT NULL,
  `questionOption` text,
  `OrderNo` int default NULL,
  PRIMARY KEY (`Id`),
  KEY `questionId` (`questionId`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `wmquestionaireanswer` (
  `Id` varchar(64) NOT NULL,
  `QuestionId` varchar(64) NOT NULL,
  `OptionId` varchar(64) default NULL,
  `PlayerId` varchar(64) default NULL,
  `Batch` varchar(64) default NULL,
  `CreateId` varchar(64) default NULL,
  `CreateTime` datetime default NULL,
  `ModifyId` varchar(64) default NULL,
  `ModifyTime` datetime default NULL,
  PRIMARY KEY (`Id`),
  KEY `QuestionId` (`QuestionId`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `wmquestionairelog` (
  `Id` varchar(64) NOT NULL,
  `QuestionaireId` varchar(64) NOT NULL,
  `QuestionId` varchar(64) default NULL,
  `OptionId` varchar(64) default NULL,
  `FromContent` text,
  `ToContent` text,
  `Type` varchar(32) default NULL,
  `Version` int default NULL,
  `CreateId` varchar(64) default NULL,
  `CreateTime` datetime default NULL,
  PRIMARY KEY (`Id`),
  KEY `QuestionaireId` (`QuestionaireId`)
) DEFAULT CHARSET=utf8;

-- The terminals (players) bound to a ward, its room and bed, and the host terminal each calls.
CREATE TABLE IF NOT EXISTS `wmtvwardref` (
  `Id` varchar(64) NOT NULL,
  `PlayerId` varchar(64) NOT NULL,
  `WardCode` varchar(64) NOT NULL,
  `RoomId` varchar(64) default NULL,
  `BedId` varchar(64) default NULL,
  `HostId` varchar(64) default NULL,
  `CallNumber` varchar(64) default NULL,
  `Enable` varchar(8) default NULL,
  `CreateId` varchar(64) default NULL,
  `CreateTime` datetime default NULL,
  `ModifyId` varchar(64) default NULL,
  `ModifyTime` datetime default NULL,
  PRIMARY KEY (`Id`),
  KEY `PlayerId` (`PlayerId`),
  KEY `WardCode` (`WardCode`)
) DEFAULT CHARSET=utf8;

-- Staff cards, each naming a doctor (staff member); one number a card.
CREATE TABLE IF NOT EXISTS `wmusercard` (
  `Id` varchar(64) NOT NULL,
  `cardNo` varchar(64) NOT NULL,
  `doctorId` varchar(64) default NULL,
  `remark` varchar(1024) default NULL,
  `CreateId` varchar(64) default NULL,
  `CreateTime` datetime default NULL,
  `ModifyId` varchar(64) default NULL,
  `ModifyTime` datetime default NULL,
  PRIMARY KEY (`Id`),
  UNIQUE KEY `cardNo` (`cardNo`)
) DEFAULT CHARSET=utf8;

-- Video on demand: categories (hospital-wide, Belong '0' and WardCode 'all', or a ward's),
-- groups with their categories in order, films (one name a category) and their videos.
CREATE TABLE IF NOT EXISTS `wmvodcate` (
  `Id` varchar(64) NOT NULL,
  `Name` varchar(255) default NULL,
  `Belong` varchar(8) default NULL,
  `WardCode` varchar(64) default NULL,
  `OrderNo` varchar(32) default NULL,
  `Enable` varchar(8) default NULL,
  `CreateId` varchar(64) default NULL,
  `CreateTime` datetime default NULL,
  `ModifyId` varchar(64) default NULL,
  `ModifyTime` datetime default NULL,
  PRIMARY KEY (`Id`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `wmvodgroup` (
  `Id` varchar(64) NOT NULL,
  `Name` varchar(255) default NULL,
  `Belong` varchar(8) default NULL,
  `WardCode` varchar(64) default NULL,
  `OrderNo` varchar(32) default NULL,
  `IsDefault` varchar(8) default NULL,
  `CreateId` varchar(64) default NULL,
  `CreateTime` datetime default NULL,
  `ModifyId` varchar(64) default NULL,
  `ModifyTime` datetime default NULL,
  PRIMARY KEY (`Id`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `wmvodgroupref` (
  `Id` varchar(64) NOT NULL,
  `GroupId` varchar(64) NOT NULL,
  `VodCateId` varchar(64) NOT NULL,
  `OrderNo` int default NULL,
  `CreateId` varchar(64) default NULL,
  `CreateTime` datetime default NULL,
  PRIMARY KEY (`Id`),
  KEY `GroupId` (`GroupId`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `wmfilm` (
  `Id` varchar(64) NOT NULL,
  `VodCateId` varchar(64) default NULL,
  `FilmName` varchar(255) default NULL,
  `IconRescourceId` varchar(64) default NULL,
  `FilmRescourceId` varchar(64) default NULL,
  `Location` varchar(255) default NULL,
  `Star` varchar(255) default NULL,
  `Director` varchar(255) default NULL,
  `Year` varchar(16) default NULL,
  `Introduction` text,
  `Enable` varchar(8) default NULL,
  `PlayCount` varchar(16) default NULL,
  `PlayTime` datetime default NULL,
  `OrderNo` varchar(32) default NULL,
  `CheckState` varchar(8) default NULL,
  `CheckWord` varchar(1024) default NULL,
  `CreateId` varchar(64) default NULL,
  `CreateTime` datetime default NULL,
  `ModifyId` varchar(64) default NULL,
  `ModifyTime` datetime default NULL,
  PRIMARY KEY (`Id`),
  UNIQUE KEY `VodCateFilm` (`VodCateId`,`FilmName`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `wmfilmvideoref` (
  `Id` varchar(64) NOT NULL,
  `FilmId` varchar(64) NOT NULL,
  `FilmResourceId` varchar(64) default NULL,
  `OrderNo` varchar(32) default NULL,
  `CreateId` varchar(64) default NULL,
  `CreateTime` datetime default NULL,
  `ModifyId` varchar(64) default NULL,
  `ModifyTime` datetime default NULL,
  PRIMARY KEY (`Id`),
  KEY `FilmId` (`FilmId`)
) DEFAULT CHARSET=utf8;

-- Hospital information: categories (a tree by ParentId, '' at the top), their items (a file of
-- wmresource each), and groups holding categories in order.
CREATE TABLE IF NOT EXISTS `wmhospitalinfocate` (
  `Id` varchar(64) NOT NULL,
  `Name` varchar(255) default NULL,
  `ParentId` varchar(64) NOT NULL default '',
  `Belong` varchar(8) default NULL,
  `WardCode` varchar(64) default NULL,
  `OrderNo` varchar(32) default NULL,
  `Category` varchar(32) default NULL,
  `Enable` varchar(8) default NULL,
  `Isparent` varchar(8) default NULL,
  `CreateId` varchar(64) default NULL,
  `CreateTime` datetime default NULL,
  `ModifyId` varchar(64) default NULL,
  `ModifyTime` datetime default NULL,
  PRIMARY KEY (`Id`),
  KEY `ParentId` (`ParentId`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `wmhospitalinfo` (
  `Id` varchar(64) NOT NULL,
  `Name` varchar(255) default NULL,
  `CategoryId` varchar(64) default NULL,
  `ResourceId` varchar(64) default NULL,
  `Remark` text,
  `OrderNo` varchar(32) default NULL,
  `CreateId` varchar(64) default NULL,
  `CreateTime` datetime default NULL,
  `ModifyId` varchar(64) default NULL,
  `ModifyTime` datetime default NULL,
  PRIMARY KEY (`Id`),
  KEY `CategoryId` (`CategoryId`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `wmhospitalinfogroup` (
  `Id` varchar(64) NOT NULL,
  `Name` varchar(255) default NULL,
  `IsDefault` varchar(8) default NULL,
  `OrderNo` varchar(32) default NULL,
  `WardCode` varchar(64) default NULL,
  `Belong` varchar(8) default NULL,
  `CreateId` varchar(64) default NULL,
  `CreateTime` datetime default NULL,
  `ModifyId` varchar(64) default NULL,
  `ModifyTime` datetime default NULL,
  PRIMARY KEY (`Id`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `wmhospitalinfogroupref` (
  `Id` varchar(64) NOT NULL,
  `GroupId` varchar(64) NOT NULL,
  `CategoryId` varchar(64) NOT NULL,
  `OrderNo` int default NULL,
  `CreateId` varchar(64) default NULL,
  `CreateTime` datetime default NULL,
  PRIMARY KEY (`Id`),
  KEY `GroupId` (`GroupId`),
  KEY `CategoryId` (`CategoryId`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `wmhospitalinforichtext` (
  `Id` varchar(64) NOT NULL,
  `Name` varchar(255) default NULL,
  `Content` mediumtext,
  `CategoryId` varchar(64) default NULL,
  `OrderNo` varchar(32) default NULL,
  `Enable` varchar(8) default NULL,
  `CreateTime` datetime default NULL,
  `ModifyTime` datetime default NULL,
  PRIMARY KEY (`Id`)
) DEFAULT CHARSET=utf8;

-- The terminals' calls (RtcCallModel's fields): State the call's progress, RecordFile the path
-- of its recording under the web's RecordDir.
-- The ward-media log records, in NLog's database-target layout, with their state.
CREATE TABLE IF NOT EXISTS `wmnlog` (
  `Id` bigint NOT NULL AUTO_INCREMENT,
  `Logged` datetime default NULL,
  `Level` varchar(16) default NULL,
  `Logger` varchar(255) default NULL,
  `Message` text,
  `Exception` text,
  `State` int default 0,
  PRIMARY KEY (`Id`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `wmavcmonitor` (
  `Id` varchar(64) NOT NULL,
  `WardCode` varchar(64) default NULL,
  `MonitorName` varchar(255) default NULL,
  `Address` varchar(1024) default NULL,
  `OrderNo` varchar(32) default NULL,
  PRIMARY KEY (`Id`)
) DEFAULT CHARSET=utf8;
