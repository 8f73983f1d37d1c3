-- Schema of the Selridex database on MariaDB (standing in for SQL Server): one MariaDB
-- database per SQL Server schema, dbo for the entity tables and APP for JobNotification.
-- Loaded by scripts/db.sh into a new data folder.

CREATE TABLE `dbo`.`AppConfig` (
    `AppConfigId` INT NOT NULL AUTO_INCREMENT,
    `Name` LONGTEXT NULL,
    `Value` LONGTEXT NULL,
    `Category` LONGTEXT NULL,
    PRIMARY KEY (`AppConfigId`)
);
CREATE TABLE `dbo`.`Company` (
    `CompanyId` INT NOT NULL AUTO_INCREMENT,
    `AppTitle` LONGTEXT NULL,
    `AppLogo` LONGBLOB NULL,
    `AppLogoExtension` LONGTEXT NULL,
    `Version` LONGBLOB NULL,
    PRIMARY KEY (`CompanyId`)
);
CREATE TABLE `dbo`.`CompanyRegulator` (
    `CompanyId` INT NOT NULL,
    `RegulatorId` INT NOT NULL,
    PRIMARY KEY (`CompanyId`, `RegulatorId`)
);
CREATE TABLE `dbo`.`CompanyReportingType` (
    `CompanyReportingTypeId` INT NOT NULL AUTO_INCREMENT,
    `CompanyId` INT NOT NULL,
    `RegulatorReportingTypeId` INT NULL,
    `Type` LONGTEXT NULL,
    `Identifier` LONGTEXT NULL,
    `IsActive` TINYINT(1) NULL,
    PRIMARY KEY (`CompanyReportingTypeId`)
);
CREATE TABLE `dbo`.`Conditional` (
    `ConditionalId` INT NOT NULL AUTO_INCREMENT,
    `SegmenDetailId` INT NOT NULL,
    `OperationId` INT NULL,
    `Type` LONGTEXT NULL,
    `IsActive` TINYINT(1) NOT NULL,
    `IsWarning` TINYINT(1) NULL,
    `IsDefault` TINYINT(1) NULL,
    PRIMARY KEY (`ConditionalId`)
);
CREATE TABLE `dbo`.`ConditionalDetail` (
    `ConditionalDetailId` INT NOT NULL AUTO_INCREMENT,
    `ConditionalId` INT NOT NULL,
    `OperationId` INT NULL,
    PRIMARY KEY (`ConditionalDetailId`)
);
CREATE TABLE `dbo`.`DataPartial` (
    `DataPartialId` INT NOT NULL AUTO_INCREMENT,
    `CIF` LONGTEXT NULL,
    `CreatedBy` INT NULL,
    PRIMARY KEY (`DataPartialId`)
);
CREATE TABLE `dbo`.`DataPartialDetail` (
    `DataPartialDetailId` INT NOT NULL AUTO_INCREMENT,
    `DataPartialId` INT NULL,
    `SegmenId` INT NULL,
    PRIMARY KEY (`DataPartialDetailId`)
);
CREATE TABLE `dbo`.`DataSource` (
    `DataSourceId` INT NOT NULL AUTO_INCREMENT,
    `DelimiterId` INT NULL,
    `Type` LONGTEXT NULL,
    `Name` LONGTEXT NULL,
    `ServerName` LONGTEXT NULL,
    `DatabaseName` LONGTEXT NULL,
    `UserName` LONGTEXT NULL,
    `Password` LONGTEXT NULL,
    `FirstRow` INT NULL,
    `IsDeleted` TINYINT(1) NOT NULL,
    `LinkServer` LONGTEXT NULL,
    `Path` LONGTEXT NULL,
    `Port` INT NULL,
    `ServiceName_SID` LONGTEXT NULL,
    `SchemaName` LONGTEXT NULL,
    `IsConnected` TINYINT(1) NULL,
    `ModifiedBy` INT NULL,
    `ModifiedDate` DATETIME(3) NULL,
    `CreatedBy` INT NULL,
    `CreatedDate` DATETIME(3) NULL,
    `CompanyId` INT NULL,
    PRIMARY KEY (`DataSourceId`)
);
CREATE TABLE `dbo`.`DefaultSegmenDetail` (
    `DefaultSegmenDetailId` INT NOT NULL AUTO_INCREMENT,
    `ColumnName` LONGTEXT NULL,
    `ColumnType` LONGTEXT NULL,
    `ColumnFormat` LONGTEXT NULL,
    `Length` INT NULL,
    `MCO` LONGTEXT NULL,
    `ReferenceCategory` LONGTEXT NULL,
    `Regex` LONGTEXT NULL,
    `Description` LONGTEXT NULL,
    `IsDataOperation` TINYINT(1) NULL,
    PRIMARY KEY (`DefaultSegmenDetailId`)
);
CREATE TABLE `dbo`.`Delimiter` (
    `DelimiterId` INT NOT NULL AUTO_INCREMENT,
    `CompanyId` INT NULL,
    `CreatedBy` INT NULL,
    `CreatedDate` DATETIME(3) NULL,
    `ModifiedBy` INT NULL,
    `ModifiedDate` DATETIME(3) NULL,
    PRIMARY KEY (`DelimiterId`)
);
CREATE TABLE `dbo`.`FileNameHeader` (
    `FileNameHeaderId` INT NOT NULL AUTO_INCREMENT,
    `CompanyId` INT NULL,
    `CreatedBy` INT NULL,
    `CreatedDate` DATETIME(3) NULL,
    `ModifiedBy` INT NULL,
    `ModifiedDate` DATETIME(3) NULL,
    PRIMARY KEY (`FileNameHeaderId`)
);
CREATE TABLE `dbo`.`FileNameHeaderDetail` (
    `FileNameHeaderDetailId` INT NOT NULL AUTO_INCREMENT,
    `FileNameHeaderId` INT NOT NULL,
    `OtherReferenceId` INT NULL,
    `Order` INT NULL,
    PRIMARY KEY (`FileNameHeaderDetailId`)
);
CREATE TABLE `dbo`.`Group` (
    `GroupId` INT NOT NULL AUTO_INCREMENT,
    `Name` LONGTEXT NULL,
    `Description` LONGTEXT NULL,
    `IsActive` TINYINT(1) NOT NULL,
    `CompanyId` INT NULL,
    `CreatedBy` INT NULL,
    `CreatedDate` DATETIME(3) NULL,
    `LastModifiedBy` INT NULL,
    `LastModifiedDate` DATETIME(3) NULL,
    PRIMARY KEY (`GroupId`)
);
CREATE TABLE `dbo`.`GroupNavigationDetail` (
    `GroupId` INT NOT NULL,
    `NavigationDetailId` INT NOT NULL,
    PRIMARY KEY (`GroupId`, `NavigationDetailId`)
);
CREATE TABLE `dbo`.`GroupPermission` (
    `GroupId` INT NOT NULL,
    `PermissionId` INT NOT NULL,
    PRIMARY KEY (`GroupId`, `PermissionId`)
);
CREATE TABLE `dbo`.`InitialConditional` (
    `InitialConditionalId` INT NOT NULL AUTO_INCREMENT,
    `InitialSegmenDetailId` INT NOT NULL,
    `OperationId` INT NULL,
    PRIMARY KEY (`InitialConditionalId`)
);
CREATE TABLE `dbo`.`InitialConditionalDetail` (
    `InitialConditionalDetailId` INT NOT NULL AUTO_INCREMENT,
    `InitialConditionalId` INT NOT NULL,
    `OperationId` INT NULL,
    PRIMARY KEY (`InitialConditionalDetailId`)
);
CREATE TABLE `dbo`.`InitialDelimiter` (
    `InitialDelimiterId` INT NOT NULL AUTO_INCREMENT,
    `Code` LONGTEXT NULL,
    PRIMARY KEY (`InitialDelimiterId`)
);
CREATE TABLE `dbo`.`InitialFileNameHeader` (
    `InitialFileNameHeaderId` INT NOT NULL AUTO_INCREMENT,
    PRIMARY KEY (`InitialFileNameHeaderId`)
);
CREATE TABLE `dbo`.`InitialFileNameHeaderDetail` (
    `InitialFileNameHeaderDetailId` INT NOT NULL AUTO_INCREMENT,
    `InitialFileNameHeaderId` INT NOT NULL,
    `OtherReferenceId` INT NULL,
    `Order` INT NULL,
    PRIMARY KEY (`InitialFileNameHeaderDetailId`)
);
CREATE TABLE `dbo`.`InitialReference` (
    `InitialReferenceId` INT NOT NULL AUTO_INCREMENT,
    PRIMARY KEY (`InitialReferenceId`)
);
CREATE TABLE `dbo`.`InitialSegmen` (
    `InitialSegmenId` INT NOT NULL AUTO_INCREMENT,
    PRIMARY KEY (`InitialSegmenId`)
);
CREATE TABLE `dbo`.`InitialSegmenDetail` (
    `InitialSegmenDetailId` INT NOT NULL AUTO_INCREMENT,
    `InitialSegmenId` INT NOT NULL,
    `Sequence` INT NULL,
    PRIMARY KEY (`InitialSegmenDetailId`)
);
CREATE TABLE `dbo`.`Job` (
    `JobId` INT NOT NULL AUTO_INCREMENT,
    `JobGuid` CHAR(36) NULL,
    `Name` LONGTEXT NULL,
    `Description` LONGTEXT NULL,
    `Type` LONGTEXT NULL,
    `Period` LONGTEXT NULL,
    `Status` TINYINT(1) NULL,
    `IsNotification` TINYINT(1) NULL,
    `RecurringRecursEvery` INT NULL,
    `RecurringWeeklyDay` LONGTEXT NULL,
    `RecurringMonthlyDay` INT NULL,
    `RecurringMonthlyTheWeek` LONGTEXT NULL,
    `RecurringMonthlyTheDay` LONGTEXT NULL,
    `RecurringMonthlyOfEvery` INT NULL,
    `RecurringDailyFrequencyOccursOnceAt` TIME(3) NULL,
    `RecurringDailyFrequencyOccursEvery` INT NULL,
    `RecurringDailyFrequencyOccursEveryStartingAt` TIME(3) NULL,
    `RecurringDailyFrequencyOccursEveryEndingAt` TIME(3) NULL,
    `RecurringDurationStartDate` DATETIME(3) NULL,
    `RecurringDurationEndDate` DATETIME(3) NULL,
    `RecurringIsDurationNoEndDate` TINYINT(1) NULL,
    `OneTimeOccurenceDate` DATETIME(3) NULL,
    `OneTimeOccurenceTime` TIME(3) NULL,
    `CompanyId` INT NULL,
    `CreatedBy` INT NULL,
    `CreatedDate` DATETIME(3) NULL,
    `ModifiedBy` INT NULL,
    `ModifiedDate` DATETIME(3) NULL,
    `LastRunBy` INT NULL,
    `PeriodData` INT NULL,
    PRIMARY KEY (`JobId`)
);
CREATE TABLE `APP`.`JobNotification` (
    `JobId` INT NOT NULL AUTO_INCREMENT,
    `JobFeedingCount` INT NOT NULL,
    `JobFileExcelCount` INT NOT NULL,
    `JobFileTextCount` INT NOT NULL,
    `JobFileExcelErrorCount` INT NOT NULL,
    `JobValidationCount` INT NOT NULL,
    `JobGenerateCount` INT NOT NULL,
    `JobUploadExcelCount` INT NOT NULL,
    `JobArchiveCount` INT NOT NULL,
    `CompanyId` INT NULL,
    PRIMARY KEY (`JobId`)
);
CREATE TABLE `dbo`.`JobStep` (
    `JobStepId` INT NOT NULL AUTO_INCREMENT,
    `JobStepGuid` CHAR(36) NULL,
    `JobId` INT NULL,
    `SegmenId` INT NULL,
    `Seq` INT NULL,
    `IsFeeding` TINYINT(1) NULL,
    `LengthSegmenDetailId` LONGTEXT NULL,
    `RegexSegmenDetailId` LONGTEXT NULL,
    `TitleSegmenDetailId` LONGTEXT NULL,
    `IsValidate` TINYINT(1) NULL,
    `IsExportToTxt` TINYINT(1) NULL,
    `IsHouseKeeping` TINYINT(1) NULL,
    `IsEnabled` TINYINT(1) NULL,
    PRIMARY KEY (`JobStepId`)
);
CREATE TABLE `dbo`.`Menu` (
    `MenuId` INT NOT NULL AUTO_INCREMENT,
    `Title` LONGTEXT NULL,
    `Description` LONGTEXT NULL,
    `IconClass` LONGTEXT NULL,
    `IsEnable` TINYINT(1) NULL,
    `OrderNumber` INT NULL,
    PRIMARY KEY (`MenuId`)
);
CREATE TABLE `dbo`.`Navigation` (
    `NavigationId` INT NOT NULL AUTO_INCREMENT,
    `MenuId` INT NULL,
    `RoleId` INT NULL,
    `Title` LONGTEXT NULL,
    `Description` LONGTEXT NULL,
    `Template` LONGTEXT NULL,
    `IconClass` LONGTEXT NULL,
    `IsEnable` TINYINT(1) NULL,
    `Url` LONGTEXT NULL,
    `OrderNumber` INT NULL,
    PRIMARY KEY (`NavigationId`)
);
CREATE TABLE `dbo`.`NavigationDetail` (
    `NavigationDetailId` INT NOT NULL AUTO_INCREMENT,
    `NavigationId` INT NOT NULL,
    `Name` LONGTEXT NULL,
    `Description` LONGTEXT NULL,
    PRIMARY KEY (`NavigationDetailId`)
);
CREATE TABLE `dbo`.`NavigationReportingType` (
    `NavigationId` INT NOT NULL,
    `ReportingTypeId` INT NOT NULL,
    PRIMARY KEY (`NavigationId`, `ReportingTypeId`)
);
CREATE TABLE `dbo`.`Operation` (
    `OperationId` INT NOT NULL AUTO_INCREMENT,
    `Code` LONGTEXT NULL,
    `Name` LONGTEXT NULL,
    `Label` LONGTEXT NULL,
    `NegationCode` LONGTEXT NULL,
    `Type` LONGTEXT NULL,
    `IsEnableValue` TINYINT(1) NULL,
    `TypeDetail` LONGTEXT NULL,
    PRIMARY KEY (`OperationId`)
);
CREATE TABLE `dbo`.`Operation1` (
    `OperationId` INT NOT NULL AUTO_INCREMENT,
    `Code` LONGTEXT NULL,
    `Name` LONGTEXT NULL,
    `Label` LONGTEXT NULL,
    PRIMARY KEY (`OperationId`)
);
CREATE TABLE `dbo`.`OtherReference` (
    `OtherReferenceId` INT NOT NULL AUTO_INCREMENT,
    `Code` LONGTEXT NULL,
    `IsUserInput` TINYINT(1) NULL,
    `Formula` LONGTEXT NULL,
    `IsActive` TINYINT(1) NOT NULL,
    `CreatedDate` DATETIME(3) NULL,
    PRIMARY KEY (`OtherReferenceId`)
);
CREATE TABLE `dbo`.`Permission` (
    `PermissionId` INT NOT NULL AUTO_INCREMENT,
    `Name` LONGTEXT NULL,
    PRIMARY KEY (`PermissionId`)
);
CREATE TABLE `dbo`.`Reference` (
    `ReferenceId` INT NOT NULL AUTO_INCREMENT,
    `Period` DATETIME(3) NULL,
    `Category` LONGTEXT NULL,
    `Code` LONGTEXT NULL,
    `Description` LONGTEXT NULL,
    `LJKCode` LONGTEXT NULL,
    `Description2` LONGTEXT NULL,
    `CompanyId` INT NULL,
    `CreatedDate` DATETIME(3) NULL,
    PRIMARY KEY (`ReferenceId`)
);
CREATE TABLE `dbo`.`ReferenceHistory` (
    `ReferenceHistoryId` INT NOT NULL AUTO_INCREMENT,
    `Period` DATETIME(3) NULL,
    `Category` LONGTEXT NULL,
    `Code` LONGTEXT NULL,
    `Description` LONGTEXT NULL,
    `LJKCode` LONGTEXT NULL,
    `Description2` LONGTEXT NULL,
    `CompanyId` INT NULL,
    `CreatedDate` DATETIME(3) NULL,
    `ExpiredDate` DATETIME(3) NOT NULL,
    PRIMARY KEY (`ReferenceHistoryId`)
);
CREATE TABLE `dbo`.`RegularExpression` (
    `RegexId` INT NOT NULL AUTO_INCREMENT,
    `Code` LONGTEXT NULL,
    `Description` LONGTEXT NULL,
    PRIMARY KEY (`RegexId`)
);
CREATE TABLE `dbo`.`Regulator` (
    `RegulatorId` INT NOT NULL AUTO_INCREMENT,
    `Name` LONGTEXT NULL,
    `Description` LONGTEXT NULL,
    PRIMARY KEY (`RegulatorId`)
);
CREATE TABLE `dbo`.`RegulatorReportingType` (
    `RegulatorReportingTypeId` INT NOT NULL AUTO_INCREMENT,
    `ReportingTypeId` INT NULL,
    `RegulatorId` INT NULL,
    `Name` LONGTEXT NULL,
    `Description` LONGTEXT NULL,
    PRIMARY KEY (`RegulatorReportingTypeId`)
);
CREATE TABLE `dbo`.`ReportablePeriod` (
    `ReportablePeriodId` INT NOT NULL AUTO_INCREMENT,
    `Name` LONGTEXT NULL,
    `IsDeleted` TINYINT(1) NOT NULL,
    `CreatedDate` DATETIME(3) NOT NULL,
    `CreatedBy` INT NOT NULL,
    `ModifiedDate` DATETIME(3) NULL,
    `ModifiedBy` INT NULL,
    PRIMARY KEY (`ReportablePeriodId`)
);
CREATE TABLE `dbo`.`ReportingPeriodFile` (
    `ReportingFileId` INT NOT NULL AUTO_INCREMENT,
    `Period` INT NULL,
    `SegmenCode` LONGTEXT NULL,
    `LJKType` LONGTEXT NULL,
    `LJKCode` LONGTEXT NULL,
    `CountFile` INT NULL,
    `TotalRowSegmen` INT NULL,
    `ImportStatus` LONGTEXT NULL,
    `CreatedDate` DATETIME(3) NULL,
    `CreatedBy` INT NULL,
    `ModifiedDate` DATETIME(3) NULL,
    `ModifiedBy` INT NULL,
    PRIMARY KEY (`ReportingFileId`)
);
CREATE TABLE `dbo`.`ReportingType` (
    `ReportingTypeId` INT NOT NULL AUTO_INCREMENT,
    `Name` LONGTEXT NULL,
    PRIMARY KEY (`ReportingTypeId`)
);
CREATE TABLE `dbo`.`Role` (
    `RoleId` INT NOT NULL AUTO_INCREMENT,
    `Name` LONGTEXT NULL,
    PRIMARY KEY (`RoleId`)
);
CREATE TABLE `dbo`.`Segmen` (
    `SegmenId` INT NOT NULL AUTO_INCREMENT,
    `Code` LONGTEXT NULL,
    `Name` LONGTEXT NULL,
    `ReportablePeriodId` INT NOT NULL,
    `TableName` LONGTEXT NULL,
    `JobId` INT NULL,
    `IsPublished` TINYINT(1) NOT NULL,
    `IsActive` TINYINT(1) NULL,
    `DelimiterId` INT NULL,
    `Version` INT NOT NULL,
    `DataOperation` LONGTEXT NULL,
    `IsSummary` TINYINT(1) NULL,
    `IsDebitur` TINYINT(1) NULL,
    `CompanyId` INT NOT NULL,
    `CreatedDate` DATETIME(3) NULL,
    `CreatedBy` INT NOT NULL,
    `ModifiedDate` DATETIME(3) NULL,
    `ModifiedBy` INT NULL,
    PRIMARY KEY (`SegmenId`)
);
CREATE TABLE `dbo`.`SegmenDetail` (
    `SegmenDetailId` INT NOT NULL AUTO_INCREMENT,
    `SegmenId` INT NOT NULL,
    `ColumnName` LONGTEXT NULL,
    `ColumnType` LONGTEXT NULL,
    `ColumnFormat` LONGTEXT NULL,
    `Length` INT NULL,
    `IsPrimaryKey` TINYINT(1) NULL,
    `MCO` LONGTEXT NULL,
    `ReferenceCategory` LONGTEXT NULL,
    `Regex` LONGTEXT NULL,
    `Description` LONGTEXT NULL,
    `Version` INT NULL,
    `DataSourceId` INT NULL,
    `SourceTableName` LONGTEXT NULL,
    `SourceColumnName` LONGTEXT NULL,
    `ReplaceQuery` LONGTEXT NULL,
    `FindChar` LONGTEXT NULL,
    `ReplaceTo` LONGTEXT NULL,
    `IsReplaceActive` TINYINT(1) NULL,
    `IsDefault` TINYINT(1) NULL,
    `DefaultValue` LONGTEXT NULL,
    `IsPartialKeyColumn` TINYINT(1) NULL,
    `Sequence` INT NULL,
    `IsReported` TINYINT(1) NULL,
    `CreatedDate` DATETIME(3) NULL,
    `CreatedBy` INT NOT NULL,
    `ModifiedDate` DATETIME(3) NULL,
    `ModifiedBy` INT NULL,
    PRIMARY KEY (`SegmenDetailId`)
);
CREATE TABLE `dbo`.`SegmenFeedingHistory` (
    `SegmenFeedingHistoryId` INT NOT NULL AUTO_INCREMENT,
    `SegmenId` INT NULL,
    `FeedingType` LONGTEXT NULL,
    `Period` INT NULL,
    `FeedingStatus` LONGTEXT NULL,
    `GenerateStatus` LONGTEXT NULL,
    `TotalRowSource` INT NULL,
    `TotalRowDestination` INT NULL,
    `FileExcelStatus` LONGTEXT NULL,
    `FileExcelErrorStatus` LONGTEXT NULL,
    `FileExcelPartialStatus` LONGTEXT NULL,
    `FileTextStatus` LONGTEXT NULL,
    `FileTextPartialStatus` LONGTEXT NULL,
    `ValidationStatus` LONGTEXT NULL,
    `ValidationPartialStatus` LONGTEXT NULL,
    `UploadExcelStatus` LONGTEXT NULL,
    `RoolbackRepository` LONGTEXT NULL,
    `VersionUsed` INT NULL,
    `TableUsed` LONGTEXT NULL,
    `TableSource` LONGTEXT NULL,
    `ArchiveStatus` LONGTEXT NULL,
    `ArchivePartialStatus` LONGTEXT NULL,
    `ArchiveBy` INT NULL,
    `ArchiveDate` DATETIME(3) NULL,
    `ArchiveDB` LONGTEXT NULL,
    `ArchiveTable` LONGTEXT NULL,
    `ModifiedDate` DATETIME(3) NULL,
    `ModifiedBy` INT NULL,
    PRIMARY KEY (`SegmenFeedingHistoryId`)
);
CREATE TABLE `dbo`.`SegmenFileHistory` (
    `SegmenFileHistoryId` INT NOT NULL AUTO_INCREMENT,
    `SegmenId` INT NULL,
    `Period` INT NULL,
    `FileName` LONGTEXT NULL,
    `Header` LONGTEXT NULL,
    `TotalRowSegmen` INT NULL,
    `TotalRowFile` INT NULL,
    `StartRow` INT NULL,
    `EndRow` INT NULL,
    `FileSize` INT NULL,
    `ModifiedDate` DATETIME(3) NULL,
    PRIMARY KEY (`SegmenFileHistoryId`)
);
CREATE TABLE `dbo`.`SegmentRelation` (
    `SegmentRelationId` INT NOT NULL AUTO_INCREMENT,
    `SourceSegmenCode` LONGTEXT NULL,
    `SourceColumnName` LONGTEXT NULL,
    `DestSegmenCode` LONGTEXT NULL,
    `DestColumnName` LONGTEXT NULL,
    PRIMARY KEY (`SegmentRelationId`)
);
CREATE TABLE `dbo`.`SegmenValidationResult` (
    `SegmenValidationResultId` INT NOT NULL AUTO_INCREMENT,
    `SegmenId` INT NULL,
    `Period` INT NULL,
    `Type` LONGTEXT NULL,
    `Result` LONGTEXT NULL,
    `Start` DATETIME(3) NULL,
    `End` DATETIME(3) NULL,
    `TotalFailed` INT NULL,
    `TotalWarning` INT NULL,
    `ProcessBy` INT NULL,
    PRIMARY KEY (`SegmenValidationResultId`)
);
CREATE TABLE `dbo`.`SegmenValidationResultDetail` (
    `SegmenValidationResultDetailId` BIGINT NOT NULL AUTO_INCREMENT,
    `SegmenValidationResultId` INT NULL,
    `ColumnName` LONGTEXT NULL,
    `DataId` INT NULL,
    `IsWarning` TINYINT(1) NULL,
    `Message` LONGTEXT NULL,
    `FileName` LONGTEXT NULL,
    PRIMARY KEY (`SegmenValidationResultDetailId`)
);
CREATE TABLE `dbo`.`SegmenVersionHistory` (
    `SegmenVersionHistoryId` INT NOT NULL AUTO_INCREMENT,
    `SegmenId` INT NOT NULL,
    `ReportablePeriodId` INT NULL,
    `TableName` LONGTEXT NULL,
    `DelimiterId` INT NULL,
    `DataOperation` LONGTEXT NULL,
    `Version` INT NULL,
    `ProcessBy` INT NOT NULL,
    `ProcessDate` DATETIME(3) NULL,
    PRIMARY KEY (`SegmenVersionHistoryId`)
);
CREATE TABLE `dbo`.`Theme` (
    `ThemeId` INT NOT NULL AUTO_INCREMENT,
    `ThemeName` LONGTEXT NULL,
    `ThemeClass` LONGTEXT NULL,
    `CompanyId` INT NULL,
    PRIMARY KEY (`ThemeId`)
);
CREATE TABLE `dbo`.`Title` (
    `TitleId` INT NOT NULL AUTO_INCREMENT,
    `Code` LONGTEXT NULL,
    `CompanyId` INT NULL,
    `CreatedDate` DATETIME(3) NULL,
    `CreatedBy` INT NULL,
    `ModifiedDate` DATETIME(3) NULL,
    `ModifiedBy` INT NULL,
    PRIMARY KEY (`TitleId`)
);
CREATE TABLE `dbo`.`TransactionLog` (
    `TransactionLog` INT NOT NULL AUTO_INCREMENT,
    `Module` LONGTEXT NULL,
    `Action` LONGTEXT NULL,
    `Evidence` LONGTEXT NULL,
    `ErrorMessage` LONGTEXT NULL,
    `FailedQuery` LONGTEXT NULL,
    `ProcessBy` INT NULL,
    `ProcessDate` DATETIME(3) NOT NULL,
    PRIMARY KEY (`TransactionLog`)
);
CREATE TABLE `dbo`.`TransactionLogRepository` (
    `Id` INT NOT NULL AUTO_INCREMENT,
    `SegmenId` INT NULL,
    `ProcessType` LONGTEXT NULL,
    `TableName` LONGTEXT NULL,
    `PK` LONGTEXT NULL,
    `ColumName` LONGTEXT NULL,
    `OldValue` LONGTEXT NULL,
    `NewValue` LONGTEXT NULL,
    `CreatedDate` DATETIME(3) NULL,
    `CreatedBy` INT NULL,
    PRIMARY KEY (`Id`)
);
CREATE TABLE `dbo`.`User` (
    `UserId` INT NOT NULL AUTO_INCREMENT,
    `UserName` LONGTEXT NULL,
    `PasswordHash` LONGTEXT NULL,
    `SecurityKey` LONGTEXT NULL,
    `DisplayName` LONGTEXT NULL,
    `FirstName` LONGTEXT NULL,
    `Initials` LONGTEXT NULL,
    `LastName` LONGTEXT NULL,
    `Email` LONGTEXT NULL,
    `PhoneNumber` LONGTEXT NULL,
    `ThumbnailPhoto` LONGBLOB NULL,
    `ProviderKey` LONGTEXT NULL,
    `PhotoExtension` LONGTEXT NULL,
    `IsActive` TINYINT(1) NULL,
    `IsDeleted` TINYINT(1) NULL,
    `CompanyId` INT NULL,
    `LastModifiedDate` DATETIME(3) NULL,
    `LastModifiedBy` LONGTEXT NULL,
    `CreatedBy` LONGTEXT NULL,
    `CreatedDate` DATETIME(3) NULL,
    PRIMARY KEY (`UserId`)
);
CREATE TABLE `dbo`.`UserActivityLog` (
    `Id` INT NOT NULL AUTO_INCREMENT,
    `Date` DATETIME(3) NOT NULL,
    `Thread` LONGTEXT NULL,
    `Level` LONGTEXT NULL,
    `Method` LONGTEXT NULL,
    `User` LONGTEXT NULL,
    `Logger` LONGTEXT NULL,
    `Action` LONGTEXT NULL,
    `Message` LONGTEXT NULL,
    `Exception` LONGTEXT NULL,
    `CompanyId` INT NULL,
    PRIMARY KEY (`Id`)
);
CREATE TABLE `dbo`.`UserGroup` (
    `UserId` INT NOT NULL,
    `GroupId` INT NOT NULL,
    PRIMARY KEY (`UserId`, `GroupId`)
);
CREATE TABLE `dbo`.`UserRole` (
    `UserId` INT NOT NULL,
    `RoleId` INT NOT NULL,
    PRIMARY KEY (`UserId`, `RoleId`)
);
CREATE TABLE `dbo`.`ValidationLog` (
    `Id` INT NOT NULL AUTO_INCREMENT,
    `Date` DATETIME(3) NOT NULL,
    `Thread` LONGTEXT NULL,
    `Level` LONGTEXT NULL,
    `Logger` LONGTEXT NULL,
    `SegmenId` INT NULL,
    `SegmenCode` LONGTEXT NULL,
    `Period` INT NULL,
    `Message` LONGTEXT NULL,
    `Exception` LONGTEXT NULL,
    `Runtime` LONGTEXT NULL,
    `CompanyId` INT NULL,
    PRIMARY KEY (`Id`)
);
ALTER TABLE `dbo`.`CompanyRegulator` ADD CONSTRAINT `Company_Regulator_Source` FOREIGN KEY (`CompanyId`) REFERENCES `dbo`.`Company`(`CompanyId`);
ALTER TABLE `dbo`.`CompanyRegulator` ADD CONSTRAINT `Company_Regulator_Target` FOREIGN KEY (`RegulatorId`) REFERENCES `dbo`.`Regulator`(`RegulatorId`);
ALTER TABLE `dbo`.`CompanyReportingType` ADD CONSTRAINT `CompanyReportingType_Company` FOREIGN KEY (`CompanyId`) REFERENCES `dbo`.`Company`(`CompanyId`);
ALTER TABLE `dbo`.`Conditional` ADD CONSTRAINT `Conditional_SegmenDetail` FOREIGN KEY (`SegmenDetailId`) REFERENCES `dbo`.`SegmenDetail`(`SegmenDetailId`) ON DELETE CASCADE;
ALTER TABLE `dbo`.`ConditionalDetail` ADD CONSTRAINT `ConditionalDetail_Conditional` FOREIGN KEY (`ConditionalId`) REFERENCES `dbo`.`Conditional`(`ConditionalId`) ON DELETE CASCADE;
ALTER TABLE `dbo`.`DataPartial` ADD CONSTRAINT `DataPartial_User` FOREIGN KEY (`CreatedBy`) REFERENCES `dbo`.`User`(`UserId`);
ALTER TABLE `dbo`.`DataPartialDetail` ADD CONSTRAINT `DataPartialDetail_DataPartial` FOREIGN KEY (`DataPartialId`) REFERENCES `dbo`.`DataPartial`(`DataPartialId`);
ALTER TABLE `dbo`.`DataSource` ADD CONSTRAINT `DataSource_Company` FOREIGN KEY (`CompanyId`) REFERENCES `dbo`.`Company`(`CompanyId`);
ALTER TABLE `dbo`.`SegmenDetail` ADD CONSTRAINT `DataSource_SegmenDetail` FOREIGN KEY (`DataSourceId`) REFERENCES `dbo`.`DataSource`(`DataSourceId`);
ALTER TABLE `dbo`.`DataSource` ADD CONSTRAINT `DataSource_User` FOREIGN KEY (`CreatedBy`) REFERENCES `dbo`.`User`(`UserId`);
ALTER TABLE `dbo`.`DataSource` ADD CONSTRAINT `DataSource_User1` FOREIGN KEY (`ModifiedBy`) REFERENCES `dbo`.`User`(`UserId`);
ALTER TABLE `dbo`.`Delimiter` ADD CONSTRAINT `Delimiter_Company` FOREIGN KEY (`CompanyId`) REFERENCES `dbo`.`Company`(`CompanyId`);
ALTER TABLE `dbo`.`Segmen` ADD CONSTRAINT `Delimiter_Segmen` FOREIGN KEY (`DelimiterId`) REFERENCES `dbo`.`Delimiter`(`DelimiterId`);
ALTER TABLE `dbo`.`Delimiter` ADD CONSTRAINT `Delimiter_User` FOREIGN KEY (`CreatedBy`) REFERENCES `dbo`.`User`(`UserId`);
ALTER TABLE `dbo`.`Delimiter` ADD CONSTRAINT `Delimiter_User1` FOREIGN KEY (`ModifiedBy`) REFERENCES `dbo`.`User`(`UserId`);
ALTER TABLE `dbo`.`FileNameHeader` ADD CONSTRAINT `FileNameHeader_Company` FOREIGN KEY (`CompanyId`) REFERENCES `dbo`.`Company`(`CompanyId`);
ALTER TABLE `dbo`.`FileNameHeader` ADD CONSTRAINT `FileNameHeader_User` FOREIGN KEY (`CreatedBy`) REFERENCES `dbo`.`User`(`UserId`);
ALTER TABLE `dbo`.`FileNameHeader` ADD CONSTRAINT `FileNameHeader_User1` FOREIGN KEY (`ModifiedBy`) REFERENCES `dbo`.`User`(`UserId`);
ALTER TABLE `dbo`.`FileNameHeaderDetail` ADD CONSTRAINT `FileNameHeaderDetail_FileNameHeader` FOREIGN KEY (`FileNameHeaderId`) REFERENCES `dbo`.`FileNameHeader`(`FileNameHeaderId`);
ALTER TABLE `dbo`.`Group` ADD CONSTRAINT `Group_Company` FOREIGN KEY (`CompanyId`) REFERENCES `dbo`.`Company`(`CompanyId`);
ALTER TABLE `dbo`.`GroupNavigationDetail` ADD CONSTRAINT `Group_NavigationDetail_Source` FOREIGN KEY (`GroupId`) REFERENCES `dbo`.`Group`(`GroupId`) ON DELETE CASCADE;
ALTER TABLE `dbo`.`GroupNavigationDetail` ADD CONSTRAINT `Group_NavigationDetail_Target` FOREIGN KEY (`NavigationDetailId`) REFERENCES `dbo`.`NavigationDetail`(`NavigationDetailId`) ON DELETE CASCADE;
ALTER TABLE `dbo`.`GroupPermission` ADD CONSTRAINT `Group_Permission_Source` FOREIGN KEY (`GroupId`) REFERENCES `dbo`.`Group`(`GroupId`) ON DELETE CASCADE;
ALTER TABLE `dbo`.`GroupPermission` ADD CONSTRAINT `Group_Permission_Target` FOREIGN KEY (`PermissionId`) REFERENCES `dbo`.`Permission`(`PermissionId`) ON DELETE CASCADE;
ALTER TABLE `dbo`.`Group` ADD CONSTRAINT `Group_User` FOREIGN KEY (`CreatedBy`) REFERENCES `dbo`.`User`(`UserId`);
ALTER TABLE `dbo`.`Group` ADD CONSTRAINT `Group_User1` FOREIGN KEY (`LastModifiedBy`) REFERENCES `dbo`.`User`(`UserId`);
ALTER TABLE `dbo`.`InitialConditional` ADD CONSTRAINT `InitialConditional_Operation1` FOREIGN KEY (`OperationId`) REFERENCES `dbo`.`Operation1`(`OperationId`);
ALTER TABLE `dbo`.`InitialConditionalDetail` ADD CONSTRAINT `InitialConditionalDetail_InitialConditional` FOREIGN KEY (`InitialConditionalId`) REFERENCES `dbo`.`InitialConditional`(`InitialConditionalId`) ON DELETE CASCADE;
ALTER TABLE `dbo`.`InitialConditionalDetail` ADD CONSTRAINT `InitialConditionalDetail_Operation1` FOREIGN KEY (`OperationId`) REFERENCES `dbo`.`Operation1`(`OperationId`);
ALTER TABLE `dbo`.`InitialFileNameHeaderDetail` ADD CONSTRAINT `InitialFileNameHeader_InitialFileNameHeaderDetail` FOREIGN KEY (`InitialFileNameHeaderId`) REFERENCES `dbo`.`InitialFileNameHeader`(`InitialFileNameHeaderId`);
ALTER TABLE `dbo`.`InitialFileNameHeaderDetail` ADD CONSTRAINT `InitialFileNameHeaderDetail_OtherReference` FOREIGN KEY (`OtherReferenceId`) REFERENCES `dbo`.`OtherReference`(`OtherReferenceId`);
ALTER TABLE `dbo`.`InitialSegmenDetail` ADD CONSTRAINT `InitialSegmen_InitialSegmenDetail` FOREIGN KEY (`InitialSegmenId`) REFERENCES `dbo`.`InitialSegmen`(`InitialSegmenId`);
ALTER TABLE `dbo`.`InitialConditional` ADD CONSTRAINT `InitialSegmenDetail_InitialConditional` FOREIGN KEY (`InitialSegmenDetailId`) REFERENCES `dbo`.`InitialSegmenDetail`(`InitialSegmenDetailId`) ON DELETE CASCADE;
ALTER TABLE `dbo`.`Segmen` ADD CONSTRAINT `Job_Segmen` FOREIGN KEY (`JobId`) REFERENCES `dbo`.`Job`(`JobId`);
ALTER TABLE `dbo`.`Job` ADD CONSTRAINT `Job_User` FOREIGN KEY (`CreatedBy`) REFERENCES `dbo`.`User`(`UserId`);
ALTER TABLE `dbo`.`Job` ADD CONSTRAINT `Job_User1` FOREIGN KEY (`ModifiedBy`) REFERENCES `dbo`.`User`(`UserId`);
ALTER TABLE `dbo`.`JobStep` ADD CONSTRAINT `JobStep_Job` FOREIGN KEY (`JobId`) REFERENCES `dbo`.`Job`(`JobId`);
ALTER TABLE `dbo`.`JobStep` ADD CONSTRAINT `JobStep_Segmen` FOREIGN KEY (`SegmenId`) REFERENCES `dbo`.`Segmen`(`SegmenId`);
ALTER TABLE `dbo`.`Navigation` ADD CONSTRAINT `Menu_Navigation` FOREIGN KEY (`MenuId`) REFERENCES `dbo`.`Menu`(`MenuId`);
ALTER TABLE `dbo`.`NavigationReportingType` ADD CONSTRAINT `Navigation_ReportingType_Source` FOREIGN KEY (`NavigationId`) REFERENCES `dbo`.`Navigation`(`NavigationId`);
ALTER TABLE `dbo`.`NavigationReportingType` ADD CONSTRAINT `Navigation_ReportingType_Target` FOREIGN KEY (`ReportingTypeId`) REFERENCES `dbo`.`ReportingType`(`ReportingTypeId`);
ALTER TABLE `dbo`.`NavigationDetail` ADD CONSTRAINT `NavigationDetail_Navigation` FOREIGN KEY (`NavigationId`) REFERENCES `dbo`.`Navigation`(`NavigationId`);
ALTER TABLE `dbo`.`Conditional` ADD CONSTRAINT `Operation1_Conditional` FOREIGN KEY (`OperationId`) REFERENCES `dbo`.`Operation1`(`OperationId`);
ALTER TABLE `dbo`.`ConditionalDetail` ADD CONSTRAINT `Operation1_ConditionalDetail` FOREIGN KEY (`OperationId`) REFERENCES `dbo`.`Operation1`(`OperationId`);
ALTER TABLE `dbo`.`FileNameHeaderDetail` ADD CONSTRAINT `OtherReference_FileNameHeaderDetail` FOREIGN KEY (`OtherReferenceId`) REFERENCES `dbo`.`OtherReference`(`OtherReferenceId`);
ALTER TABLE `dbo`.`Reference` ADD CONSTRAINT `Reference_Company` FOREIGN KEY (`CompanyId`) REFERENCES `dbo`.`Company`(`CompanyId`);
ALTER TABLE `dbo`.`ReferenceHistory` ADD CONSTRAINT `ReferenceHistory_Company` FOREIGN KEY (`CompanyId`) REFERENCES `dbo`.`Company`(`CompanyId`);
ALTER TABLE `dbo`.`RegulatorReportingType` ADD CONSTRAINT `Regulator_RegulatorReportingType` FOREIGN KEY (`RegulatorId`) REFERENCES `dbo`.`Regulator`(`RegulatorId`);
ALTER TABLE `dbo`.`CompanyReportingType` ADD CONSTRAINT `RegulatorReportingType_CompanyReportingType` FOREIGN KEY (`RegulatorReportingTypeId`) REFERENCES `dbo`.`RegulatorReportingType`(`RegulatorReportingTypeId`);
ALTER TABLE `dbo`.`Segmen` ADD CONSTRAINT `ReportablePeriod_Segmen` FOREIGN KEY (`ReportablePeriodId`) REFERENCES `dbo`.`ReportablePeriod`(`ReportablePeriodId`);
ALTER TABLE `dbo`.`SegmenVersionHistory` ADD CONSTRAINT `ReportablePeriod_SegmenVersionHistory` FOREIGN KEY (`ReportablePeriodId`) REFERENCES `dbo`.`ReportablePeriod`(`ReportablePeriodId`);
ALTER TABLE `dbo`.`ReportablePeriod` ADD CONSTRAINT `ReportablePeriod_User` FOREIGN KEY (`CreatedBy`) REFERENCES `dbo`.`User`(`UserId`);
ALTER TABLE `dbo`.`ReportablePeriod` ADD CONSTRAINT `ReportablePeriod_User1` FOREIGN KEY (`ModifiedBy`) REFERENCES `dbo`.`User`(`UserId`);
ALTER TABLE `dbo`.`ReportingPeriodFile` ADD CONSTRAINT `ReportingPeriodFile_User` FOREIGN KEY (`CreatedBy`) REFERENCES `dbo`.`User`(`UserId`);
ALTER TABLE `dbo`.`ReportingPeriodFile` ADD CONSTRAINT `ReportingPeriodFile_User1` FOREIGN KEY (`ModifiedBy`) REFERENCES `dbo`.`User`(`UserId`);
ALTER TABLE `dbo`.`RegulatorReportingType` ADD CONSTRAINT `ReportingType_RegulatorReportingType` FOREIGN KEY (`ReportingTypeId`) REFERENCES `dbo`.`ReportingType`(`ReportingTypeId`);
ALTER TABLE `dbo`.`Navigation` ADD CONSTRAINT `Role_Navigation` FOREIGN KEY (`RoleId`) REFERENCES `dbo`.`Role`(`RoleId`);
ALTER TABLE `dbo`.`Segmen` ADD CONSTRAINT `Segmen_Company` FOREIGN KEY (`CompanyId`) REFERENCES `dbo`.`Company`(`CompanyId`);
ALTER TABLE `dbo`.`DataPartialDetail` ADD CONSTRAINT `Segmen_DataPartialDetail` FOREIGN KEY (`SegmenId`) REFERENCES `dbo`.`Segmen`(`SegmenId`);
ALTER TABLE `dbo`.`Segmen` ADD CONSTRAINT `Segmen_User` FOREIGN KEY (`CreatedBy`) REFERENCES `dbo`.`User`(`UserId`);
ALTER TABLE `dbo`.`Segmen` ADD CONSTRAINT `Segmen_User1` FOREIGN KEY (`ModifiedBy`) REFERENCES `dbo`.`User`(`UserId`);
ALTER TABLE `dbo`.`SegmenDetail` ADD CONSTRAINT `SegmenDetail_Segmen` FOREIGN KEY (`SegmenId`) REFERENCES `dbo`.`Segmen`(`SegmenId`) ON DELETE CASCADE;
ALTER TABLE `dbo`.`SegmenDetail` ADD CONSTRAINT `SegmenDetail_User` FOREIGN KEY (`CreatedBy`) REFERENCES `dbo`.`User`(`UserId`);
ALTER TABLE `dbo`.`SegmenDetail` ADD CONSTRAINT `SegmenDetail_User1` FOREIGN KEY (`ModifiedBy`) REFERENCES `dbo`.`User`(`UserId`);
ALTER TABLE `dbo`.`SegmenFileHistory` ADD CONSTRAINT `SegmenFileHistory_Segmen` FOREIGN KEY (`SegmenId`) REFERENCES `dbo`.`Segmen`(`SegmenId`);
ALTER TABLE `dbo`.`SegmenValidationResult` ADD CONSTRAINT `SegmenValidationResult_Segmen` FOREIGN KEY (`SegmenId`) REFERENCES `dbo`.`Segmen`(`SegmenId`);
ALTER TABLE `dbo`.`SegmenValidationResult` ADD CONSTRAINT `SegmenValidationResult_User` FOREIGN KEY (`ProcessBy`) REFERENCES `dbo`.`User`(`UserId`);
ALTER TABLE `dbo`.`SegmenValidationResultDetail` ADD CONSTRAINT `SegmenValidationResultDetail_SegmenValidationResult` FOREIGN KEY (`SegmenValidationResultId`) REFERENCES `dbo`.`SegmenValidationResult`(`SegmenValidationResultId`);
ALTER TABLE `dbo`.`SegmenVersionHistory` ADD CONSTRAINT `SegmenVersionHistory_Delimiter` FOREIGN KEY (`DelimiterId`) REFERENCES `dbo`.`Delimiter`(`DelimiterId`);
ALTER TABLE `dbo`.`SegmenVersionHistory` ADD CONSTRAINT `SegmenVersionHistory_Segmen` FOREIGN KEY (`SegmenId`) REFERENCES `dbo`.`Segmen`(`SegmenId`);
ALTER TABLE `dbo`.`SegmenVersionHistory` ADD CONSTRAINT `SegmenVersionHistory_User` FOREIGN KEY (`ProcessBy`) REFERENCES `dbo`.`User`(`UserId`);
ALTER TABLE `dbo`.`Theme` ADD CONSTRAINT `Theme_Company` FOREIGN KEY (`CompanyId`) REFERENCES `dbo`.`Company`(`CompanyId`);
ALTER TABLE `dbo`.`Title` ADD CONSTRAINT `Title_Company` FOREIGN KEY (`CompanyId`) REFERENCES `dbo`.`Company`(`CompanyId`);
ALTER TABLE `dbo`.`Title` ADD CONSTRAINT `Title_User` FOREIGN KEY (`CreatedBy`) REFERENCES `dbo`.`User`(`UserId`);
ALTER TABLE `dbo`.`Title` ADD CONSTRAINT `Title_User1` FOREIGN KEY (`ModifiedBy`) REFERENCES `dbo`.`User`(`UserId`);
ALTER TABLE `dbo`.`User` ADD CONSTRAINT `User_Company` FOREIGN KEY (`CompanyId`) REFERENCES `dbo`.`Company`(`CompanyId`);
ALTER TABLE `dbo`.`UserGroup` ADD CONSTRAINT `User_Group2_Source` FOREIGN KEY (`UserId`) REFERENCES `dbo`.`User`(`UserId`) ON DELETE CASCADE;
ALTER TABLE `dbo`.`UserGroup` ADD CONSTRAINT `User_Group2_Target` FOREIGN KEY (`GroupId`) REFERENCES `dbo`.`Group`(`GroupId`) ON DELETE CASCADE;
ALTER TABLE `dbo`.`UserRole` ADD CONSTRAINT `User_Role_Source` FOREIGN KEY (`UserId`) REFERENCES `dbo`.`User`(`UserId`) ON DELETE CASCADE;
ALTER TABLE `dbo`.`UserRole` ADD CONSTRAINT `User_Role_Target` FOREIGN KEY (`RoleId`) REFERENCES `dbo`.`Role`(`RoleId`) ON DELETE CASCADE;

-- Data sources: the text that a delimiter separates fields with.
ALTER TABLE `dbo`.`Delimiter` ADD `Code` LONGTEXT NULL;

-- Segment design: the tables of the report storage that are not per segment (the whole layout is
-- at the top of Context/SelridexEntities.Segmen.cs; GenerateTable makes the per-segment ones).
CREATE TABLE `dbo`.`SegmenDataVersion` (
    `SegmenDataVersionId` INT NOT NULL AUTO_INCREMENT,
    `SegmenId` INT NOT NULL,
    `Period` INT NOT NULL,
    `Version` INT NOT NULL,
    `ModifiedDate` DATETIME(3) NULL,
    `ModifiedBy` INT NULL,
    PRIMARY KEY (`SegmenDataVersionId`)
);
CREATE TABLE `dbo`.`ValidationCorrectionLog` (
    `CorrectionGuid` CHAR(36) NOT NULL,
    `SegmenId` INT NOT NULL,
    `Period` INT NULL,
    `Action` LONGTEXT NULL,
    `Start` DATETIME(3) NULL,
    `End` DATETIME(3) NULL,
    `TotalFailed` INT NULL,
    `TotalWarning` INT NULL,
    `ProcessBy` INT NULL,
    PRIMARY KEY (`CorrectionGuid`)
);
CREATE TABLE `dbo`.`ValidationCorrectionLogDetail` (
    `ValidationCorrectionLogDetailId` BIGINT NOT NULL AUTO_INCREMENT,
    `CorrectionGuid` CHAR(36) NOT NULL,
    `DataId` INT NULL,
    `Type` LONGTEXT NULL,
    `Result` LONGTEXT NULL,
    `Message` LONGTEXT NULL,
    PRIMARY KEY (`ValidationCorrectionLogDetailId`)
);
-- Administration: the link tables of users, groups, roles, permissions and navigation
-- details (above) cascade on delete, so that deleting either end takes its links; and the
-- template fields of the Initial* rows that GenerateInitialData copies to each new company.
ALTER TABLE `dbo`.`InitialSegmen` ADD COLUMN IF NOT EXISTS `Code` LONGTEXT NULL,
    ADD COLUMN IF NOT EXISTS `Name` LONGTEXT NULL, ADD COLUMN IF NOT EXISTS `ReportablePeriodId` INT NULL;
ALTER TABLE `dbo`.`InitialSegmenDetail` ADD COLUMN IF NOT EXISTS `ColumnName` LONGTEXT NULL,
    ADD COLUMN IF NOT EXISTS `ColumnType` LONGTEXT NULL, ADD COLUMN IF NOT EXISTS `Length` INT NULL,
    ADD COLUMN IF NOT EXISTS `MCO` LONGTEXT NULL;
ALTER TABLE `dbo`.`InitialReference` ADD COLUMN IF NOT EXISTS `Category` LONGTEXT NULL,
    ADD COLUMN IF NOT EXISTS `Code` LONGTEXT NULL, ADD COLUMN IF NOT EXISTS `Description` LONGTEXT NULL;

-- Segment design: the technical validation rules of the segments' columns (PublishSegmenRuleValidation).
CREATE TABLE `dbo`.`SegmenRuleValidation` (
    `SegmenRuleValidationId` INT NOT NULL AUTO_INCREMENT,
    `SegmenId` INT NOT NULL,
    `SegmenDetailId` INT NOT NULL,
    `Rule` VARCHAR(20) NOT NULL,
    `Value` LONGTEXT NULL,
    PRIMARY KEY (`SegmenRuleValidationId`),
    KEY (`SegmenId`),
    CONSTRAINT `SegmenRuleValidation_SegmenDetail` FOREIGN KEY (`SegmenDetailId`) REFERENCES `dbo`.`SegmenDetail`(`SegmenDetailId`) ON DELETE CASCADE
);

-- Jobs and feeding: the run history of the database jobs (one row per thing a step does).
CREATE TABLE `dbo`.`JobMonitoring` (
    `JobMonitoringId` INT NOT NULL AUTO_INCREMENT,
    `JobGuid` CHAR(36) NOT NULL,
    `StepGuid` CHAR(36) NULL,
    `StepName` LONGTEXT NULL,
    `JobStepSeq` INT NOT NULL,
    `Start` DATETIME(3) NULL,
    `Duration` LONGTEXT NULL,
    `ResultStatus` LONGTEXT NULL,
    `message` LONGTEXT NULL,
    `LastRunDate` DATETIME(3) NULL,
    `LastRunBy` LONGTEXT NULL,
    PRIMARY KEY (`JobMonitoringId`)
);
