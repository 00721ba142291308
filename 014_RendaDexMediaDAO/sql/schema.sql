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
  `Remark` varchar(1024) default NULL,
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

CREATE TABLE IF NOT EXISTS `resourcerecipe` (
  `Id` varchar(64) NOT NULL,
  `Name` varchar(255) default NULL,
  `Type` varchar(64) default NULL,
  `TimePartId` varchar(64) default NULL,
  `CreateUserId` varchar(64) default NULL,
  `CreateTime` datetime default NULL,
  `ModifyUserId` varchar(64) default NULL,
  `ModifyTime` datetime default NULL,
  `Remark` varchar(255) default NULL,
  `State` varchar(64) default NULL,
  PRIMARY KEY (`Id`)
) DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS `resourcerecipeitem` (
  `Id` varchar(64) NOT NULL,
  `RecipeId` varchar(64) default NULL,
  `Name` varchar(255) default NULL,
  `Path` varchar(1024) default NULL,
  `Type` varchar(64) default NULL,
  `Length` int NOT NULL default 0,
  `Priority` int NOT NULL default 0,
  `Volume` int NOT NULL default 0,
  `State` varchar(64) default NULL,
  `CheckUserId` varchar(64) default NULL,
  `CheckTime` datetime default NULL,
  `UserName` varchar(255) default NULL,
  `ResourceDate` varchar(64) default NULL,
  `Size` bigint NOT NULL default 0,
  PRIMARY KEY (`Id`)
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
CREATE TABLE IF NOT EXISTS `rtccalllog` (
  `SerialNo` varchar(64) NOT NULL,
  `FromDevice` varchar(255) default NULL,
  `FromIP` varchar(64) default NULL,
  `CallType` int default NULL,
  `ToDevice` varchar(255) default NULL,
  `CallTime` datetime default NULL,
  `CallName` varchar(255) default NULL,
  `ServiceType` varchar(64) default NULL,
  `State` int default 0,
  `RecordFile` varchar(1024) default NULL,
  PRIMARY KEY (`SerialNo`),
  KEY `CallTime` (`CallTime`)
) DEFAULT CHARSET=utf8;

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
